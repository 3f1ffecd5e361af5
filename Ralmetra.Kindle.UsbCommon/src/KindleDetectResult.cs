/*
 * Pairs a detected mounted device with its detection status; neither value is checked, so Device
 * may be null.
 */
namespace Ralmetra.Kindle.UsbCommon
{
    public class KindleDetectResult
    {
        public IMountedDevice Device { get; private set; }
        public KindleDetectStatus Status { get; private set; }

        public KindleDetectResult(IMountedDevice device, KindleDetectStatus status)
        {
            this.Device = device;
            this.Status = status;
        }
    }
}
