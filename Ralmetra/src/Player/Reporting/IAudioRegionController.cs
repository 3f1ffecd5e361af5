/*
 * Receives audio regions reported as listened through a single callback method.
 */
using Ralmetra.Mobile.AudioPlayer.Reporting;

namespace Ralmetra.Player.Reporting
{
    public interface IAudioRegionController
    {
        void OnRegionListened(AudioRegion region);
    };
}
