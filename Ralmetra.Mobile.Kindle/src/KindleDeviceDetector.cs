/*
 * Reports a Kindle as attached when the app context's attached-device lookup finds one, and
 * accepts only vendor id 0x1949 as a Kindle.
 */
using Android.Hardware.Usb;
using Ralmetra.Mobile.Kindle.Extensions;

namespace Ralmetra.Mobile.Kindle
{
    internal class KindleDeviceDetector : IKindleDeviceDetector
    {
        public const int KindleVendorId = 0x1949;

        public bool CanDetect => true;

        public bool IsDeviceAttached()
            => Android.App.Application.Context.GetAttachedKindleDevice().HasValue;

        public bool IsValidVendorId(int vendorId) => vendorId == KindleVendorId;
    }
}
