/*
 * Nullable timestamps for the last sync of shelves, trash, document metadata and notes. Each one
 * stays null until it is set, which keeps "never synced" separate from DateTime.MinValue.
 */
using System;

namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class SyncDatesDto
    {
        private DateTime? _lastSyncTime;
        private DateTime? _fullSyncRequested;

        public DateTime? LastShelvesSync { get; set; }

        public DateTime? LastTrashSync { get; set; }

        public DateTime? LastSyncDocumentsMeta { get; set; }

        public DateTime? LastSyncTime
        {
            set { _lastSyncTime = value; }
        }

        public DateTime? LastSyncNotes { get; set; }

        public DateTime? FullSyncRequested
        {
            get { return _fullSyncRequested; }
        }
    }
}
