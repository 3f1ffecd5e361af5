/*
 * Opens Realm instances from a configuration and runs work against them. The work either runs on a
 * short-lived Realm that the factory opens and disposes, or on a Realm the caller supplies.
 * Repositories are resolved from the IoC container and bound to one Realm, so each is valid only
 * while that Realm stays open. The overloads without a realm parameter go through WithRealm: they
 * open a fresh Realm, do their lookup or change, and close it before returning. A process-wide
 * instance is built lazily from the container's IRealmConfig.
 */
using System;
using Optional;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.IoC;
using Realms;
using IoCContainer = Ralmetra.Mobile.IoC.IoCContainer;

namespace Ralmetra.Mobile.Db.DataAccess
{
    public class RealmFactory : IRealmFactory
    {
        /// <summary>
        /// This runs on the first access of Instance, so IRealmConfig must be registered in the
        /// container by then; Lazy's default mode runs the creation only once, even across threads.
        /// </summary>
        private static readonly Lazy<IRealmFactory> Lazy = new Lazy<IRealmFactory>(() =>
            new RealmFactory(IoCContainer.Instance.Resolve<IRealmConfig>()));

        public static IRealmFactory Instance => Lazy.Value;

        /// <summary>
        /// Static helper that opens a Realm for any configuration; the instance WithRealm methods
        /// pass their own config to it.
        /// </summary>
        public static Realm GetInstance(IRealmConfig realmConfig)
        {
            return Realm.GetInstance(realmConfig.RealmConfiguration);
        }

        private readonly IRealmConfig _realmConfig;

        /// <summary>
        /// The constructor is private, so instances come only from Instance or Create.
        /// </summary>
        private RealmFactory(IRealmConfig realmConfig)
        {
            _realmConfig = realmConfig;
        }

        public static IRealmFactory Create(IRealmConfig config) => new RealmFactory(config);

        /// <summary>
        /// The caller owns the returned Realm and must dispose it; unlike WithRealm, nothing here
        /// closes it.
        /// </summary>
        public Realm GetInstance()
        {
            return Realm.GetInstance(_realmConfig.RealmConfiguration);
        }

        public T WithRealm<T>(Func<Realm, T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Using disposes the Realm as soon as action returns, so action should copy plain data
            // out rather than return managed objects.
            return GetInstance(_realmConfig).Using(action);
        }

        public void WithRealm(Action<Realm> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            GetInstance(_realmConfig).Using(action);
        }

        public T GetRealmRepository<T>(Realm realm)
            where T : IRealmRepository
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            // RealmRepository stores the Realm it is given, so a repository resolved here must not
            // outlive that Realm.
            return IoCContainer.Instance.ResolveWithRealm<T>(realm);
        }

        /// <summary>
        /// Resolves the generic write repository registered for persisted type T, bound to the
        /// given Realm.
        /// </summary>
        private IWriteRepository<T> GetWriteRepository<T>(Realm realm)
            where T : IPersistedItem
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            return IoCContainer.Instance.ResolveWithRealm<IWriteRepository<T>>(realm);
        }

        /// <summary>
        /// Resolves the generic read repository registered for persisted type T, bound to the given
        /// Realm.
        /// </summary>
        private IReadRepository<T> GetReadRepository<T>(Realm realm)
            where T : IPersistedItem
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            return IoCContainer.Instance.ResolveWithRealm<IReadRepository<T>>(realm);
        }

        public void Write<T>(Guid localId, Action<T> action)
            where T : IPersistedItem
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A Realm is opened just for this write and closed right after the repository's Write
            // for localId returns.
            WithRealm(realm => GetWriteRepository<T>(realm)
                .Write(localId, action));
        }

        public Option<T> GetById<T>(Realm realm, Guid localId)
            where T : IPersistedItem
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            return GetReadRepository<T>(realm)
                .GetById(localId);
        }
        
        /// <summary>
        /// mapping runs while the caller's Realm is open, so it can read fields of the managed
        /// object into a detached result.
        /// </summary>
        public Option<TR> GetById<T, TR>(Realm realm, Guid localId, Func<T, TR> mapping)
            where T : IPersistedItem
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            return GetReadRepository<T>(realm)
                .GetById(localId)
                .Map(mapping);
        }
        
        /// <summary>
        /// mapping is applied inside WithRealm, before the Realm is disposed, so it can copy data
        /// out of the managed T while that data is still readable.
        /// </summary>
        public Option<TR> GetById<T, TR>(Guid localId, Func<T, TR> mapping)
            where T : IPersistedItem
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }
            
            return WithRealm(realm => GetReadRepository<T>(realm)
                .GetById(localId)
                .Map(mapping));
        }

        /// <summary>
        /// FlatMap lets mapping itself yield None; the result is None when either the lookup or the
        /// mapping gives None.
        /// </summary>
        public Option<TR> GetById<T, TR>(Guid localId, Func<T, Option<TR>> mapping)
            where T : IPersistedItem
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            return WithRealm(realm => GetReadRepository<T>(realm)
                .GetById(localId)
                .FlatMap(mapping));
        }

        /// <summary>
        /// The repository exists only while action runs, because the Realm is closed afterwards;
        /// action should not keep a reference to it.
        /// </summary>
        public void UseRepository<T>(Action<T> action)
            where T : IRealmRepository
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            WithRealm(realm => action(GetRealmRepository<T>(realm)));
        }

        /// <summary>
        /// The caller owns this Realm and it is not disposed here, so several repository calls can
        /// share one Realm or one open transaction.
        /// </summary>
        public void UseRepository<T>(Realm realm, Action<T> action)
            where T : IRealmRepository
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            action(GetRealmRepository<T>(realm));
        }

        public TR UseRepository<T, TR>(Realm realm, Func<T, TR> action)
            where T : IRealmRepository
        {
            if (realm == null)
            {
                throw new ArgumentNullException(nameof(realm));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return action(GetRealmRepository<T>(realm));
        }

        public TR UseRepository<T, TR>(Func<T, TR> action)
            where T : IRealmRepository
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return WithRealm(realm => action(GetRealmRepository<T>(realm)));
        }

        /// <summary>
        /// Nothing runs when no object has localId; the Realm is opened and closed either way.
        /// </summary>
        public void WhenExists<T>(Guid localId, Action<T> onSome) where T : IPersistedItem
        {
            if (onSome == null)
            {
                throw new ArgumentNullException(nameof(onSome));
            }

            WithRealm(realm =>
            {
                GetById<T>(realm, localId)
                    .MatchSome(onSome);
            });
        }
        
        /// <summary>
        /// The open Realm is passed along so onSome can reach other repositories or transactions on
        /// it before it closes.
        /// </summary>
        public void WhenExists<T>(Guid localId, Action<T, Realm> onSome) where T : IPersistedItem
        {
            if (onSome == null)
            {
                throw new ArgumentNullException(nameof(onSome));
            }

            WithRealm(realm =>
            {
                GetById<T>(realm, localId)
                    .MatchSome(v => onSome(v, realm));
            });
        }
        
        /// <summary>
        /// Map runs inside WithRealm, and ValueOr runs only after the Realm is closed; the fallback
        /// factory is called only when no object was found.
        /// </summary>
        public TR WhenExists<T, TR>(Guid localId, Func<T, Realm, TR> onSome, Func<TR> noneValue) where T : IPersistedItem
        {
            if (onSome == null)
            {
                throw new ArgumentNullException(nameof(onSome));
            }

            if (noneValue == null)
            {
                throw new ArgumentNullException(nameof(noneValue));
            }

            return WithRealm(realm =>
            {
                return GetById<T>(realm, localId)
                    .Map(v => onSome(v, realm));
            }).ValueOr(noneValue);
        }
        
        public TR WhenExists<T, TR>(Guid localId, Func<T, Realm, TR> onSome, TR noneValue) where T : IPersistedItem
        {
            if (onSome == null)
            {
                throw new ArgumentNullException(nameof(onSome));
            }

            // For a value-type TR this check never fires. For a reference type, a null fallback is
            // rejected even when the object exists.
            if (noneValue == null)
            {
                throw new ArgumentNullException(nameof(noneValue));
            }

            return WithRealm(realm =>
            {
                return GetById<T>(realm, localId)
                    .Map(v => onSome(v, realm));
            }).ValueOr(noneValue);
        }
    }
}
