/*
 * Settable record of one stats entry tied to a VersionId, with its start time, ReadTimeSeconds,
 * send flag, serialized regions and audio and finished flags.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Publications
{
    public class TimeStatsDto
    {
        private int? _utcOffset;

        public long Id { get; set; }
        public long LocalStartTime { get; set; }
        public int ReadTimeSeconds { get; set; }
        public bool Send { get; set; }
        /// <summary>
        /// WordCount and IsAudio are nullable, so a missing value stays distinct from zero or
        /// false.
        /// </summary>
        public int? WordCount { get; set; }
        public string SerializedRegions { get; set; }
        public bool? IsAudio { get; set; }

        public int? UtcOffset
        {
            set
            {
                _utcOffset = value;
            }
        }

        public bool WasListen { get; set; }
        public long VersionId { get; set; }
        public bool IsFinished { get; set; }
    }
}
