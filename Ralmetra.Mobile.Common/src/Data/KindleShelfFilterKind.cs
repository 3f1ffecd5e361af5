using System;

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Filters of the Kindle shelf; several can be active at once. All holds every filter.
    /// </summary>
    [Flags]
    public enum KindleShelfFilterKind
    {
        Purchased = 1 << 0,
        Ebooks = 1 << 1,
        Audiobooks = 1 << 2,
        Filename = 1 << 3,
        New = 1 << 4,
        LoadedOnDevice = 1 << 5,
        RemovedFromDevice = 1 << 6,
        InPreparing = 1 << 7,
        All = Purchased | Ebooks | Audiobooks | Filename | New | LoadedOnDevice | RemovedFromDevice | InPreparing,
    }
}
