using System;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common.Reporting
{
    /// <summary>
    /// One listening session of a publication as the time stats service stores it: when it began,
    /// the seconds listened, the words (or, for recorded audio, the seconds) counted, the regions
    /// covered and whether the book was finished. Id is 0 until the first save stores the session.
    /// </summary>
    public class TimeStats
    {
        public long Id { get; set; }

        public IVersionInfo Document { get; set; }

        public IReadRegionsWrapper ReadRegions { get; set; }

        public DateTime StartListenTime { get; set; }

        public int ReadTimeSeconds { get; set; }

        public int WordCount { get; set; }

        public bool IsFinished { get; set; }
    }
}
