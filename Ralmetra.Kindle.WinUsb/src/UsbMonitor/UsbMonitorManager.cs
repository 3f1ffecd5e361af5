using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Ralmetra.Kindle.WinUsb.UsbMonitor
{
    /// <summary>
    /// Asks Windows to send a window WM_DEVICECHANGE for every device interface class and turns
    /// the arrival and removal messages into a stream of UsbDeviceData.
    /// </summary>
    public sealed class UsbMonitorManager
    {
        private const int WmDeviceChange = 0x0219;
        private const int DbtDevTypDeviceInterface = 5;
        private const int DeviceNotifyWindowHandle = 0;
        private const int DeviceNotifyAllInterfaceClasses = 4;

        private readonly Subject<UsbDeviceData> _deviceData = new Subject<UsbDeviceData>();
        private IntPtr _notificationHandle;

        public IObservable<UsbDeviceData> DeviceDataStream => _deviceData.AsObservable();

        public void Register(IntPtr windowHandle)
        {
            var filter = new DevBroadcastDeviceInterface
            {
                Size = Marshal.SizeOf<DevBroadcastDeviceInterface>(),
                DeviceType = DbtDevTypDeviceInterface
            };
            var buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, DeviceNotifyWindowHandle | DeviceNotifyAllInterfaceClasses);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void Unregister()
        {
            if (_notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(_notificationHandle);
                _notificationHandle = IntPtr.Zero;
            }
        }

        /// <summary>Handles a window message; only device interface arrivals and removals are passed on.</summary>
        public void HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            if (msg != WmDeviceChange || lparam == IntPtr.Zero || !Enum.IsDefined(typeof(UsbDeviceChangeEvent), (int)wparam))
            {
                return;
            }

            var header = Marshal.PtrToStructure<DevBroadcastDeviceInterface>(lparam);
            if (header.DeviceType != DbtDevTypDeviceInterface)
            {
                return;
            }

            var nameOffset = Marshal.OffsetOf<DevBroadcastDeviceInterface>(nameof(DevBroadcastDeviceInterface.Name)).ToInt32();
            var name = Marshal.PtrToStringUni(lparam + nameOffset) ?? string.Empty;
            _deviceData.OnNext(new UsbDeviceData((UsbDeviceChangeEvent)(int)wparam, header.ClassGuid, ToInterface(header.ClassGuid), name));
        }

        private static UsbDeviceInterface ToInterface(Guid classGuid)
        {
            return Enum.GetValues(typeof(UsbDeviceInterface)).Cast<UsbDeviceInterface>()
                .FirstOrDefault(x => typeof(UsbDeviceInterface).GetField(x.ToString()).GetCustomAttribute<EnumGuidAttribute>()?.Guid == classGuid);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
