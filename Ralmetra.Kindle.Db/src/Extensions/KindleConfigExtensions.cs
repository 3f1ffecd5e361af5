using Ralmetra.Kindle.Db.Settings.Models;

namespace Ralmetra.Kindle.Db.Extensions
{
    public static class KindleConfigExtensions
    {
        /// <summary>
        /// A Kindle is activated once its device id and serial number are stored (SaveKindleConfig).
        /// </summary>
        public static bool IsActivated(this IKindleConfig config) => config.DeviceId.HasValue && config.SerialNumber.HasValue;
    }
}
