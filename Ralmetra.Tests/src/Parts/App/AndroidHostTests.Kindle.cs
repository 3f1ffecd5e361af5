using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf.Kindle;

namespace Ralmetra.Tests.Parts.App;

public partial class AndroidHostTests
{
    private const string KindleSerial = "G000K91234567890";

    /// <summary>
    /// The Kindle setup's folder and serial number steps as the phone's user goes through them: the
    /// Kindle plugged in and its storage mounted, the folder chosen in the system's picker (which the
    /// app opens through its relay activity and whose result comes back through it), the USB
    /// permission granted when the app asks for it to read the serial.
    /// </summary>
    [Test, Order(18)]
    public void TheKindleWizard_TakesTheFolderPickedInTheSystemsPicker_AndTheSerialThatTheUsbGrantLetsItRead()
    {
        var kindle = Directory.CreateDirectory(Path.Combine(_folder, "kindle", "documents")).Parent!.FullName;
        global::Android.Hardware.Usb.UsbDevice device = null;
        string uuid = null;
        IConfigureKindleViewModel wizard = null;
        var picked = new List<string>();
        void Grant(global::Android.Hardware.Usb.UsbDevice asked) => _host.Looper.Dispatch(() => _host.Runtime.AnswerUsbPermission(asked, true));
        _host.Runtime.UsbPermissionRequested += Grant;
        try
        {
            _host.Looper.Dispatch(() =>
            {
                device = _host.Runtime.AttachUsbDevice("/dev/bus/usb/001/003", 0x1949, 0x0004, KindleSerial, "Kindle", "Amazon");
                uuid = _host.Runtime.Mount(kindle, "Kindle");
                wizard = IoCContainer.Instance.Resolve<IConfigureKindleViewModel>();
                wizard.PickDirectoryViewModel.PickDirectoryStream.Subscribe(picked.Add);
                wizard.PickDirectoryViewModel.ButtonClickCommand.Execute(Mock.Of<IActionButtonInfo>());
            });
            Assert.IsTrue(WaitFor(() => _host.Runtime.IsPickerOpen), "the folder picker is not open");

            _host.Looper.Dispatch(() => _host.Runtime.AnswerPicker(kindle));

            Assert.IsTrue(WaitFor(() => wizard.ViewIndex == (int)KindleSubMenuKind.SerialNumber), "the wizard is not at the serial number step");
            Assert.AreEqual(new[] { $"content://com.android.externalstorage.documents/tree/{uuid}%3A" }, picked);
            Assert.IsInstanceOf<Ralmetra.Droid.MainActivity>(_host.Runtime.Activity, "the picker's relay activity did not finish");

            _host.Looper.Dispatch(() => wizard.SerialNumberViewModel.DetectSerialNumberCommand.Execute(Mock.Of<IActionButtonInfo>()));

            Assert.IsTrue(WaitFor(() => wizard.SerialNumberViewModel.SerialNumber == KindleSerial), "the serial number is not read");
        }
        finally
        {
            _host.Runtime.UsbPermissionRequested -= Grant;
            _host.Looper.Dispatch(() =>
            {
                ((Ralmetra.ViewModels.IViewModelBase)wizard)?.Destroy();
                if (device != null)
                    _host.Runtime.DetachUsbDevice(device);
                _host.Runtime.Unmount(kindle);
            });
            _host.Looper.RunPending(TimeSpan.FromMilliseconds(200));
        }
    }
}
