/*
 * Entry point for Realm access: it opens instances, looks items up by local id, resolves
 * repositories bound to a given Realm and runs callbacks against a Realm. Overloads that take no
 * Realm open their own, so callers need not hold one. Overloads that take a Realm mark it NotNull.
 */
using System;
using JetBrains.Annotations;
using Ralmetra.Kindle.Db.Models;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public interface IKindleRealmFactory
{
    Realm GetInstance();

    Option<T> GetById<T>([NotNull] Realm realm, Guid localId) where T : IKindlePersistedItem;

    Option<TR> GetById<T, TR>(Guid localId, [NotNull] Func<T, TR> mapping) where T : IKindlePersistedItem;

    T GetRealmRepository<T>([NotNull] Realm realm) where T : IKindleRealmRepository;

    void UseRepository<T>([NotNull] Action<T> action) where T : IKindleRealmRepository;

    TR UseRepository<T, TR>([NotNull] Func<T, TR> action) where T : IKindleRealmRepository;

    void WhenExists<T>(Guid localId, [NotNull] Action<T> onSome) where T : IKindlePersistedItem;

    T WithRealm<T>([NotNull] Func<Realm, T> action);

    void WithRealm([NotNull] Action<Realm> action);
}
