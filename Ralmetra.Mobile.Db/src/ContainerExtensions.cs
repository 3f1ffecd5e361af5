/*
 * Adds a shorthand that resolves T from the container, with the given Realm passed as the
 * resolution argument.
 */
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Mobile.Db
{
    public static class ContainerExtensions
    {
        public static T ResolveWithRealm<T>(this IContainer container, Realm realm)
        {
            return container.Resolve<T, Realm>(realm);
        }
    }
}
