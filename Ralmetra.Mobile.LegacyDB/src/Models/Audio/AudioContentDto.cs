/*
 * Settable record tying an audiobook remote id to an optional ebook remote id, with LectorName, a
 * version number and a set of boolean flags.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Audio
{
    public class AudioContentDto
    {
        public long AudiobookRemoteId { get; set; }
        /// <summary>
        /// Nullable, unlike AudiobookRemoteId, so a record need not name an ebook.
        /// </summary>
        public long? EbookRemoteId { get; set; }
        public string LectorName { get; set; }
        public bool IsArtificial { get; set; }
        public bool NeedsGeneration { get; set; }
        public bool IsUnlimited { get; set; }
        public long Version { get; set; }
        public bool IsDefault { get; set; }
        public bool UserWasNotified { get; set; }
        public bool ForceManualUpdate { get; set; }
        public bool SynchrobookRequireNotification { get; set; }
        public bool SynchrobookConflict { get; set; }
    }
}
