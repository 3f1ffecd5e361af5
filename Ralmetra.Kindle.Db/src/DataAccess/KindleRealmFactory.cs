/*
 * Opens Realm instances from an injected configuration and resolves repositories bound to a given
 * Realm through the IoC container. Methods that take no Realm go through WithRealm, which opens a
 * fresh instance for that single call and passes it to the callback through the Using extension.
 * GetById with a mapping, both UseRepository overloads and WhenExists are built on WithRealm.
 * Methods that take a Realm work on the caller's instance and do not dispose it. Each
 * reference-type argument of a public member is checked, and a null one throws
 * ArgumentNullException before any Realm is opened.
 */
using System;
using JetBrains.Annotations;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public class KindleRealmFactory : IKindleRealmFactory
{
    /// <summary>
    /// Set once in the constructor and never null; it is read on every call that opens a Realm.
    /// </summary>
    private readonly IKindleRealmConfig _realmConfig;

    public KindleRealmFactory(IKindleRealmConfig kindleRealmConfig)
    {
        _realmConfig = kindleRealmConfig ?? throw new ArgumentNullException(nameof(kindleRealmConfig));
    }

    /// <summary>
    /// Each call opens a new Realm from the current RealmConfiguration, and nothing here disposes
    /// the returned instance.
    /// </summary>
    public Realm GetInstance()
    {
        return Realm.GetInstance(_realmConfig.RealmConfiguration);
    }

    public Option<T> GetById<T>([NotNull] Realm realm, Guid localId) where T : IKindlePersistedItem
    {
        if (realm == null)
        {
            throw new ArgumentNullException(nameof(realm));
        }

        // The read repository is bound to the caller's Realm. An unknown localId yields None.
        return GetReadRepository<T>(realm).GetById(localId);
    }

    public Option<TR> GetById<T, TR>(Guid localId, [NotNull] Func<T, TR> mapping) where T : IKindlePersistedItem
    {
        if (mapping == null)
        {
            throw new ArgumentNullException(nameof(mapping));
        }

        // The mapping runs inside the WithRealm callback, while the Realm opened for this call is
        // in use. If localId is missing the result is None and the mapping is never called.
        return WithRealm(realm => GetReadRepository<T>(realm).GetById(localId).Map(mapping));
    }

    public T GetRealmRepository<T>([NotNull] Realm realm) where T : IKindleRealmRepository
    {
        if (realm == null)
        {
            throw new ArgumentNullException(nameof(realm));
        }

        // The container builds the repository with this Realm, so the repository reads and writes
        // through the caller's instance.
        return IoCContainer.Instance.ResolveWithKindleRealm<T>(realm);
    }

    public void UseRepository<T>([NotNull] Action<T> action) where T : IKindleRealmRepository
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // Each call opens its own Realm and builds a new repository on it, so repositories from
        // separate calls never share an instance.
        WithRealm(realm => action(GetRealmRepository<T>(realm)));
    }

    public TR UseRepository<T, TR>([NotNull] Func<T, TR> action) where T : IKindleRealmRepository
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        return WithRealm(realm => action(GetRealmRepository<T>(realm)));
    }

    public void WhenExists<T>(Guid localId, [NotNull] Action<T> onSome) where T : IKindlePersistedItem
    {
        if (onSome == null)
        {
            throw new ArgumentNullException(nameof(onSome));
        }

        // onSome runs only when an item with localId exists. Otherwise nothing happens and no
        // error is raised.
        WithRealm(realm => GetById<T>(realm, localId).MatchSome(onSome));
    }

    public T WithRealm<T>([NotNull] Func<Realm, T> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // Calls the static GetInstance with the stored config, so every WithRealm call opens a new
        // Realm.
        return GetInstance(_realmConfig).Using(action);
    }

    public void WithRealm([NotNull] Action<Realm> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        GetInstance(_realmConfig).Using(action);
    }

    /// <summary>
    /// Resolves the read repository for item type T bound to the given Realm. Both GetById
    /// overloads share it.
    /// </summary>
    private static IKindleReadRepository<T> GetReadRepository<T>(Realm realm) where T : IKindlePersistedItem
    {
        if (realm == null)
        {
            throw new ArgumentNullException(nameof(realm));
        }

        return IoCContainer.Instance.ResolveWithKindleRealm<IKindleReadRepository<T>>(realm);
    }

    /// <summary>
    /// This static form opens a Realm from a config without needing a factory instance. Both
    /// WithRealm overloads use it.
    /// </summary>
    public static Realm GetInstance(IKindleRealmConfig kindleRealmConfig)
    {
        if (kindleRealmConfig == null)
        {
            throw new ArgumentNullException(nameof(kindleRealmConfig));
        }

        return Realm.GetInstance(kindleRealmConfig.RealmConfiguration);
    }
}
