using Ralmetra.Core.Comm.Push;

namespace Ralmetra.Mobile.Common.Data
{
    public static class OsTypeExtensions
    {
        /// <summary>
        /// The system the push service registers a token for: an Android token that came through
        /// Galvorio's messaging (isMsal) is a Galvorio registration.
        /// </summary>
        public static DeviceOs ToDeviceOs(this OsType os, bool isMsal)
        {
            if (os == OsType.iOS)
                return DeviceOs.IOs;

            return isMsal ? DeviceOs.Galvorio : DeviceOs.Android;
        }
    }
}
