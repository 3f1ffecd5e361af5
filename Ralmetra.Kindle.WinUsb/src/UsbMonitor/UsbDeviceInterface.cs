namespace Ralmetra.Kindle.WinUsb.UsbMonitor
{
    /// <summary>Device interface classes of the arriving or leaving device, by their Windows class GUID.</summary>
    public enum UsbDeviceInterface
    {
        [EnumGuid]
        Unknown,

        [EnumGuid("A5DCBF10-6530-11D2-901F-00C04FB951ED")]
        UsbDevice,

        [EnumGuid("53F56307-B6BF-11D0-94F2-00A0C91EFB8B")]
        Disk,

        [EnumGuid("53F5630D-B6BF-11D0-94F2-00A0C91EFB8B")]
        Volume,

        [EnumGuid("6AC27878-A6FA-4155-BA85-F98F491D4F33")]
        PortableDevice
    }
}
