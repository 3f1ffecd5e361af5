using System;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>
    /// Where a book stands against the attached Kindle. Flags, so the books selection filter can
    /// hold several at once; Unknown (0) is what a book read without a status gets. A book the
    /// server lists gets ExistingOnDeviceNoFormat, New's value: it is new until a Kindle holds it.
    /// </summary>
    [Flags]
    public enum DeviceBookStatus
    {
        Unknown = 0,
        New = 1,
        InPreparing = 2,
        LoadedOnDevice = 4,
        RemovedFromDevice = 8,
        ExistingOnDeviceNoFormat = New
    }
}
