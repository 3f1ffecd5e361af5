/*
 * Static clock that reads Now and UtcNow from a lazily created date-time service, which by default
 * is resolved from the IoC container on first use. Setup replaces the Lazy with one built from the
 * supplied factory, so reads made after it use the new service and any service already created is
 * dropped.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Extensions
{
    public static class DateTimeOffsetProvider
    {
        private static Lazy<IDateTimeOffsetService> _factory = new Lazy<IDateTimeOffsetService>(
            () => IoCContainer.Instance.Resolve<IDateTimeOffsetService>()
        );
        public static DateTimeOffset Now => _factory.Value.Now;

        public static DateTimeOffset UtcNow => _factory.Value.UtcNow;

        public static void Setup(Func<IDateTimeOffsetService> factory)
        {
            if (factory is null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            _factory = new Lazy<IDateTimeOffsetService>(factory);
        }
    }
}
