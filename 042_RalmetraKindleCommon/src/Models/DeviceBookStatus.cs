using System;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>
    /// Where a book stands against the attached Kindle. Flags, so the books selection filter can
    /// hold several at once; Unknown (0) is what a book read without a status gets.
    /// </summary>
    [Flags]
    public enum DeviceBookStatus
    {
        Unknown = 0,
        New = 1,
        InPreparing = 2,
        LoadedOnDevice = 4,
        RemovedFromDevice = 8,
        ExistingOnDeviceNoFormat = 16
    }
}
