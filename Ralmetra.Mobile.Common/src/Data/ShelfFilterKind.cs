using System;

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Shelf filters; several can be active at once, stored together as one int.
    /// </summary>
    [Flags]
    public enum ShelfFilterKind
    {
        /// <summary>
        /// No filter set: the shelf shows every publication.
        /// </summary>
        AllFiction = 0,
        Recent = 1 << 0,
        ReadyForOffline = 1 << 1,
        Kindle = 1 << 2,
        /// <summary>
        /// Read and Unread narrow the shelf by reading state when only one of them is set.
        /// </summary>
        Read = 1 << 3,
        Unread = 1 << 4,
        OnlyDownloaded = 1 << 5,
    }
}
