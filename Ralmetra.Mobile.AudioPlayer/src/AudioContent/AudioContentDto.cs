/*
 * Maps one row of the sqlite-net "audiocontent" table, which pairs an audio document with an
 * optional ebook and holds its narrator details, stored version and per-user flags.
 * WaitingForAudioGeneration is the only property kept out of the table.
 */
using System;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using SQLite;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    [Table("audiocontent")]
    public class AudioContentDto
    {
        /// <summary>
        /// Local row key that SQLite assigns on insert, separate from AudioId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public long Id { get; set; }

        [Indexed]
        [Column("audioId")]
        public long AudioId { get; set; }

        /// <summary>
        /// Null when the audio has no linked ebook.
        /// </summary>
        [Column("ebookId")]
        [Indexed]
        public long? EbookId { get; set; }

        [Column("lectorname")]
        public string LectorName { get; set; }

        [Column("isartificial")]
        public bool IsArtificial { get; set; }

        [Column("needsgeneration")]
        public bool NeedsGeneration { get; set; }

        [Column("isunlimited")]
        public bool IsUnlimited { get; set; }

        [Column("version")]
        public long Version { get; set; }

        [Column("lastupdatecheckdatetime")]
        public DateTime LastUpdateCheckDateTime { get; set; }

        /// <summary>
        /// Marks the ebook's default audio; the repository clears it on the previous default when
        /// it sets a new one.
        /// </summary>
        [Column("isdefault")]
        public bool IsDefault { get; set; }

        [Column("userwasnotified")]
        public bool UserWasNotified { get; set; }

        [Column("forceManualUpdate")]
        public bool ForceManualUpdate { get; set; }

        [Column("synchrobookRequireNotification")]
        public bool SynchrobookRequireNotification { get; set; }

        [Column("synchrobookConfilict")]
        public bool SynchrobookConfilict { get; set; }

        [Ignore]
        public bool WaitingForAudioGeneration { get; set; }
    }
}
