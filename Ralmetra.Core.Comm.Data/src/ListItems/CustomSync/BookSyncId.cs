/*
 * Pairs a book id with a version. IsPaper is false only when the version is -1, which the isBook
 * constructor sets; the parameterless constructor leaves 0.
 */
using System;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public class BookSyncId
	{
		public long Id { get; set; }
		public long Version { get; set; }

		public bool IsPaper => Version != -1;

		public BookSyncId()
		{ }

		public BookSyncId(bool isBook)
		{
			if (isBook)
				Version = -1;
		}
	}
}
