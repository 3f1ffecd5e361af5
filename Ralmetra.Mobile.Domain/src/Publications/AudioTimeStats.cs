/*
 * Mutable data holder for one audio listening session: which publication, when it started, its
 * length, word count, read regions and finished flag. ToString renders every property for logging.
 */
using System;
using Ralmetra.Core.Comm.Unlimited;
using Optional;

namespace Ralmetra.Mobile.Domain.Publications
{
    public class AudioTimeStats
    {
        /// <summary>
        /// Optional ID, which may hold no value. ToString prints the Option as it stands.
        /// </summary>
        public Option<Guid> TimeStatsId { get; set; }
        public ReadRegions ReadRegions { get; set; }
        public DateTimeOffset StartListenTime { get; set; }
        public Guid PublicationId { get; set; }
        public int LengthInSeconds { get; set; }
        public int WordCount { get; set; }
        public bool IsFinished { get; set; }

        /// <summary>
        /// Prints name: value pairs in declaration order, so the log output follows the property
        /// layout.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(TimeStatsId)}: {TimeStatsId}, {nameof(ReadRegions)}: {ReadRegions}, " +
                   $"{nameof(StartListenTime)}: {StartListenTime}, {nameof(PublicationId)}: {PublicationId}, " +
                   $"{nameof(LengthInSeconds)}: {LengthInSeconds}, {nameof(WordCount)}: {WordCount}, " +
                   $"{nameof(IsFinished)}: {IsFinished}";
        }
    }
}
