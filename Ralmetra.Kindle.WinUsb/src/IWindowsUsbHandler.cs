using System;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Kindle.WinUsb
{
    /// <summary>The Windows USB handler learns of device changes through a window's messages.</summary>
    public interface IWindowsUsbHandler : IUsbHandler
    {
        /// <summary>Registers the window whose WM_DEVICECHANGE messages report USB devices.</summary>
        void Register(IntPtr handle);

        void WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
