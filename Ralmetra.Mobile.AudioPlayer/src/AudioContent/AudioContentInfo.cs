/*
 * Carries, as plain settable properties, whether audio content is available, its version info and
 * DTO, and whether a synchrobook conflict exists.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.AudioPlayer.AudioContent;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public class AudioContentInfo : IAudioContentInfo
    {
        public bool HasAvailableAudioContent { get; set; }
        public IVersionInfo Audio { get; set; }
        public AudioContentDto AudioContentDto { get; set; }
        public bool HasSynchrobookConflict { get; set; }
    }
}
