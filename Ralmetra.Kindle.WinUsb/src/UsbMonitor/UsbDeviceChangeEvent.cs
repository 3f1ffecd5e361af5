namespace Ralmetra.Kindle.WinUsb.UsbMonitor
{
    /// <summary>The WM_DEVICECHANGE events the monitor passes on (DBT_DEVICEARRIVAL, DBT_DEVICEREMOVECOMPLETE).</summary>
    public enum UsbDeviceChangeEvent
    {
        Arrival = 0x8000,
        RemoveComplete = 0x8004
    }
}
