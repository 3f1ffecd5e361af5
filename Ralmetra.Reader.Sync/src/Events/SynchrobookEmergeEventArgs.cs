using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    /// <summary>
    /// An audiobook on the device that a sync linked to an ebook already on the device: the two
    /// now make a synchrobook.
    /// </summary>
    public class SynchrobookEmergeEventArgs
    {
        public VersionInfo Audiobook { get; set; }

        public VersionInfo Ebook { get; set; }
    }
}
