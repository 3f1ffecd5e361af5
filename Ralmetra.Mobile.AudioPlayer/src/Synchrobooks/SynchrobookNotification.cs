/*
 * Immutable value pairing an audio version id with an epub version id, compared by value so two
 * notifications for the same pair are equal.
 */
namespace Ralmetra.Mobile.AudioPlayer.Synchrobooks
{
    public class SynchrobookNotification
    {
        public SynchrobookNotification(long audioVersionId, long epubVersionId)
        {
            AudioVersionId = audioVersionId;
            EpubVersionId = epubVersionId;
        }
        public long AudioVersionId { get; }

        public long EpubVersionId { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            var item = obj as SynchrobookNotification;
            if (ReferenceEquals(item, null)) return false;
            return AudioVersionId == item.AudioVersionId && EpubVersionId == item.EpubVersionId;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes keeps equal pairs hashing alike, as Equals requires.
            return AudioVersionId.GetHashCode() ^ EpubVersionId.GetHashCode();
        }
    }
}
