/*
 * Result shape of the audio lookups in IAudioContentService, pairing an availability flag, the
 * audio version, the stored AudioContentDto and a synchrobook conflict flag, all settable.
 */
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public interface IAudioContentInfo
    {
        bool HasAvailableAudioContent { get; set; }
        IVersionInfo Audio { get; set; }
        AudioContentDto AudioContentDto { get; set; }
        bool HasSynchrobookConflict { get; set; }
    }
}
