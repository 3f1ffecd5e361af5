/*
 * Holds the last time each kind of sync ran; every date is nullable so it can be absent, and
 * clearDates resets them.
 */
using System;

namespace Ralmetra.Reader.Db.Documents
{
    public interface ISyncDates
    {
        DateTime? LastShelvesSync { get; set; }

        DateTime? LastSyncDocumentsMeta { get; set; }

        DateTime? LastSyncTime { get; set; }

        DateTime? LastSyncNotes { get; set; }

        DateTime? FullSyncRequested { get; set; }

        DateTime? LastTrashSync { get; set; }

        void clearDates();
    }
}
