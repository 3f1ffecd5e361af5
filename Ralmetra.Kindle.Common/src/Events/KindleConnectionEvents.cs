/*
 * Publishes a device-detached event through EventsHub, always sending the one shared instance that
 * the private constructor keeps unique.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Kindle.Common.Events
{
	public static class KindleConnectionEvents
	{
		public class DeviceDetachedInKindleMode
		{
			private static readonly DeviceDetachedInKindleMode Instance = new DeviceDetachedInKindleMode();
			private DeviceDetachedInKindleMode() { }
			public static void Publish() => EventsHub.Publish(Instance);
		}
	}
}
