/*
 * Mutable removal schedule: relative tick counts for deletion from device and from server, kept
 * with the server and local sync instants.
 */
using System;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IPublicationRemovalData
    {
        long RelativeTicksToDeleteFromDevice { get; set; }
        long RelativeTicksToDeleteFromServer { get; set; }
        DateTimeOffset ServerSyncTimeUtc { get; set; }
        DateTimeOffset LocalSyncTimeUtc { get; set; }
    }
}
