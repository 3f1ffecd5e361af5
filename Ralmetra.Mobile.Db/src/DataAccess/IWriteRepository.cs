/*
 * Generic write access that runs an action on the item with a given local Guid.
 */
using System;
using Ralmetra.Mobile.Db.Models;
namespace Ralmetra.Mobile.Db.DataAccess
{
	public interface IWriteRepository<out T> : IRealmRepository where T : IPersistedItem
	{
		void Write(Guid localId, Action<T> action);
	}
}
