using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// What the device the app runs on supports, as its platform info tells.
    /// </summary>
    public static class DeviceSupportChecker
    {
        /// <summary>
        /// An e-ink device the app supports: its screen shows no animations or ripples.
        /// </summary>
        public static bool IsSupportedEink => IoCContainer.Instance.Resolve<IPlatformInfo>().IsSupportedEink;
    }
}
