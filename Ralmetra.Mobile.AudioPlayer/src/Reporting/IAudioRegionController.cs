/*
 * Publishing side for listened audio regions, one AudioRegion per call.
 */
namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public interface IAudioRegionController
    {
        void OnRegionListened(AudioRegion region);
    }
}
