/*
 * Immutable record of one USB device change: its kind, device class GUID, interface and name, all
 * set once in the constructor.
 */
using System;

namespace Ralmetra.Kindle.WinUsb.UsbMonitor
{
    public class UsbDeviceData
    {
        public UsbDeviceData(UsbDeviceChangeEvent action, Guid classGuid, UsbDeviceInterface deviceInterface, string name)
        {
            // Only the name is checked for null; the other arguments are stored as given.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            Action = action;
            ClassGuid = classGuid;
            DeviceInterface = deviceInterface;
            Name = name;
        }

        public Guid ClassGuid { get; }
        public UsbDeviceInterface DeviceInterface { get; }
        public string Name { get; }
        public UsbDeviceChangeEvent Action { get; }
    }
}
