/*
 * A table-of-contents entry that holds its start page, link data and target chapter, nested
 * through SubItems into a tree.
 */
using Ralmetra.Core.Epub.Reader.Container;
using System.Collections.Generic;

namespace Ralmetra.ViewModel
{
	public class TableOfContentsItem
	{
		public int StartPage { get; set; }

		public string Title { get; set; }

		public string SectionNumber { get; set; }

		public string Id { get; set; }

		public string Href { get; set; }

		public string Src { get; set; }

		public bool IsReadChapter { get; set; }

		public Chapter Target { get; set; }

		/// <summary>
		/// Child entries; the class never sets this, so it can be null.
		/// </summary>
		public List<TableOfContentsItem> SubItems { get; set; }
	}
}
