/*
 * Wires the database path provider into the container: SingletonFactory gets a method that builds
 * KindleDatabasePathProvider, and the interface registration resolves through
 * SingletonFactory.Instance.
 */
using System;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Common
{
	public static class KindleCommonModuleConfiguration
	{
		public static void ConfigureContainer(IContainer container)
		{
			// A null container throws before anything is registered.
			if (container == null) throw new ArgumentNullException(nameof(container));

			Core.Utils.Client.SingletonFactory.FactoryMethod<KindleDatabasePathProvider>(() => new KindleDatabasePathProvider());
			container.RegisterType<IKindleDatabasePathProvider>(
				() => Core.Utils.Client.SingletonFactory.Instance<KindleDatabasePathProvider>());
		}
	}
}
