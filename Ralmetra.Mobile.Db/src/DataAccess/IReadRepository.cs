/*
 * Generic read access for persisted items: lookup by local Guid returns an Option, and GetAll
 * enumerates the stored items.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.Models;
using Optional;
namespace Ralmetra.Mobile.Db.DataAccess
{
	public interface IReadRepository<T> : IRealmRepository where T : IPersistedItem
	{
		Option<T> GetById(Guid localId);

		IEnumerable<T> GetAll();
	}
}
