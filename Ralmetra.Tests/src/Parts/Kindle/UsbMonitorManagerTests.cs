using System.Runtime.InteropServices;
using Ralmetra.Kindle.WinUsb.UsbMonitor;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class UsbMonitorManagerTests
    {
        [Test]
        public void HwndHandler_DeviceInterfaceArrival_IsPublishedWithItsClassAndName()
        {
            var manager = new UsbMonitorManager();
            var received = new List<UsbDeviceData>();
            manager.DeviceDataStream.Subscribe(received.Add);
            const string name = @"\\?\usb#vid_1949&pid_0004";
            var message = Marshal.AllocHGlobal(28 + 2 * (name.Length + 1));
            Marshal.WriteInt32(message, 4, 5);
            Marshal.Copy(new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33").ToByteArray(), 0, message + 12, 16);
            Marshal.Copy((name + "\0").ToCharArray(), 0, message + 28, name.Length + 1);

            manager.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x8000, message);
            manager.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x0007, message);
            Marshal.FreeHGlobal(message);

            var data = received.Single();
            Assert.That((data.Action, data.DeviceInterface, data.Name), Is.EqualTo((UsbDeviceChangeEvent.Arrival, UsbDeviceInterface.PortableDevice, name)));
        }
    }
}
