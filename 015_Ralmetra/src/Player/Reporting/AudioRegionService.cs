using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Mobile.AudioPlayer.Reporting;

namespace Ralmetra.Player.Reporting
{
    /// <summary>
    /// The player's listened regions: each region reported to the controller goes out on the
    /// stream to the reporting that counts listening. One instance serves both interfaces.
    /// </summary>
    public class AudioRegionService : IAudioRegionService, IAudioRegionController
    {
        private readonly Subject<AudioRegion> _listenedRegions = new Subject<AudioRegion>();

        public IObservable<AudioRegion> ListenedRegionsStream => _listenedRegions.AsObservable();

        public void OnRegionListened(AudioRegion region)
        {
            _listenedRegions.OnNext(region);
        }
    }
}
