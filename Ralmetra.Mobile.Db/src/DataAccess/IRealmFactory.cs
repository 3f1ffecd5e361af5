/*
 * Central access point to the Realm database. It hands out Realm instances and runs callbacks
 * against them, resolves repositories bound to a Realm, and looks up or writes persisted items by
 * local Guid. Overloads differ in whether the caller passes in its own Realm.
 */
using System;
using Ralmetra.Mobile.Db.Models;
using Optional;
using Realms;
namespace Ralmetra.Mobile.Db.DataAccess
{
	public interface IRealmFactory
	{
		Realm GetInstance();

		T WithRealm<T>(Func<Realm, T> action);

		void WithRealm(Action<Realm> action);

		T GetRealmRepository<T>(Realm realm) where T : IRealmRepository;

		void Write<T>(Guid localId, Action<T> action) where T : IPersistedItem;

		Option<T> GetById<T>(Realm realm, Guid localId) where T : IPersistedItem;

		/// <summary>
		/// mapping turns the found item into TR, so the caller receives the projected value.
		/// </summary>
		Option<TR> GetById<T, TR>(Realm realm, Guid localId, Func<T, TR> mapping) where T : IPersistedItem;

		Option<TR> GetById<T, TR>(Guid localId, Func<T, TR> mapping) where T : IPersistedItem;

		/// <summary>
		/// Here mapping itself returns an Option, so a found item can still map to none.
		/// </summary>
		Option<TR> GetById<T, TR>(Guid localId, Func<T, Option<TR>> mapping) where T : IPersistedItem;

		void UseRepository<T>(Action<T> action) where T : IRealmRepository;

		void UseRepository<T>(Realm realm, Action<T> action) where T : IRealmRepository;

		TR UseRepository<T, TR>(Realm realm, Func<T, TR> action) where T : IRealmRepository;

		TR UseRepository<T, TR>(Func<T, TR> action) where T : IRealmRepository;

		void WhenExists<T>(Guid localId, Action<T> onSome) where T : IPersistedItem;

		void WhenExists<T>(Guid localId, Action<T, Realm> onSome) where T : IPersistedItem;

		/// <summary>
		/// noneValue gives the result when no item has the given id. This overload takes it as a
		/// factory, and the next overload takes it as a ready value.
		/// </summary>
		TR WhenExists<T, TR>(Guid localId, Func<T, Realm, TR> onSome, Func<TR> noneValue) where T : IPersistedItem;

		TR WhenExists<T, TR>(Guid localId, Func<T, Realm, TR> onSome, TR noneValue) where T : IPersistedItem;
	}
}
