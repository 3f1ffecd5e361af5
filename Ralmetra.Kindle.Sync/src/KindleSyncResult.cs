/*
 * Carries the publication ids a sync action confirmed, which KindleSyncManager sends at logout;
 * null is rejected, so an action that confirmed nothing passes an empty sequence.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Kindle.Sync
{
    public class KindleSyncResult
    {
        public KindleSyncResult(IEnumerable<PublicationId> confirmedItems)
        {
            ConfirmedItems = confirmedItems ?? throw new ArgumentNullException(nameof(confirmedItems));
        }

        public IEnumerable<PublicationId> ConfirmedItems { get; }
    }
}
