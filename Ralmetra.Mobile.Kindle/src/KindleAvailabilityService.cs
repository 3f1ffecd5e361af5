using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Kindle
{
	/// <summary>
	/// The phone reaches the reader over USB, which its mobile OS offers on Android; the platform
	/// info is read when asked.
	/// </summary>
	internal class KindleAvailabilityService : IKindleAvailabilityService
	{
		private readonly IContainer _container;

		public KindleAvailabilityService(IContainer container)
		{
			_container = container;
		}

		public bool IsSupportedMobileOs() => _container.Resolve<IKindlePlatformInfo>().IsDroid;
	}
}
