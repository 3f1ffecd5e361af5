/*
 * Resolves a T from the IoC container and passes the given Realm into the resolution, so the
 * resolved object works against that database.
 */
using System;
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Kindle.Db
{
    public static class ContainerExtensions
    {
        public static T ResolveWithKindleRealm<T>(this IContainer container, Realm realm)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (realm == null)
            {
                throw new ArgumentNullException("realm");
            }

            return container.Resolve<T, Realm>(realm);
        }
    }
}
