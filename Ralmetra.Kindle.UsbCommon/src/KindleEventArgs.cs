/*
 * Event data carrying one mounted device; the constructor throws on null, so Info is never null.
 */
using System;

namespace Ralmetra.Kindle.UsbCommon
{
    public class KindleEventArgs : EventArgs
    {
        public IMountedDevice Info { get; }

        public KindleEventArgs(IMountedDevice info)
        {
            this.Info = info ?? throw new ArgumentNullException(nameof(info));
        }
    }
}
