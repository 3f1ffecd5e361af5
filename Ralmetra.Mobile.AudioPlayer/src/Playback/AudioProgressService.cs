/*
 * Keeps a percentage progress for audiobook version records in step with playback and republishes
 * which ids changed. The constructor resolves its dependencies from the IoC container and
 * subscribes to two player streams: position-change ids, batched and de-duplicated before being
 * turned into a percentage, and audio-ended ids, which set progress to 100. Both handlers run on
 * the task pool and write Progress onto the repository's version info objects, copying it to a
 * linked ebook for synchrobooks. Ids that were recalculated are pushed to
 * AudioProgressChangedStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public class AudioProgressService : IAudioProgressService
    {
        private readonly IScheduleProvider _scheduleProvider;
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly IAudioTocRepository _audioTocRepository;
        /// <summary>
        /// Subject behind AudioProgressChangedStream; it only receives ids whose progress was
        /// actually recalculated.
        /// </summary>
        private readonly ISubject<long> _audioProgressChangedStream;
        private readonly IAudioPositionChangedService _audioPositionChangedService;
        private readonly ILogService _logService;
        private readonly IAudioPlayerService _audioPlayerService;
        private string Tag => GetType().ToString();
        /// <summary>
        /// Holds the position-change subscription, so assigning a new Disposable disposes the
        /// previous one.
        /// </summary>
        private readonly System.Reactive.Disposables.SerialDisposable _audioPositionChangedSubscription = new System.Reactive.Disposables.SerialDisposable();


        public AudioProgressService()
        {
            _scheduleProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            _audioProgressChangedStream = new Subject<long>();
            _audioPositionChangedService = IoCContainer.Instance.Resolve<IAudioPositionChangedService>();
            _versionInfoRepository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();
            _audioTocRepository = IoCContainer.Instance.Resolve<IAudioTocRepository>();
            _logService = IoCContainer.Instance.Resolve<ILogService>();
            // A batch is emitted after 20 seconds or 100 ids, whichever comes first, so a steady
            // stream of ticks causes at most one recalculation per id per batch; an empty batch
            // only logs.
            _audioPositionChangedSubscription.Disposable = _audioPositionChangedService.AudioPositionChangedStream
                .Buffer(TimeSpan.FromSeconds(20), 100, _scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.TaskPool)
                .Subscribe(s => OnAudioProgressChanged(s.Distinct().ToList()));
            _audioPlayerService = IoCContainer.Instance.Resolve<IAudioPlayerService>();
            _audioPlayerService.AudioEndedStream.ObserveOn(_scheduleProvider.TaskPool).Subscribe(OnAudioEnded);
        }

        /// <summary>
        /// Marks a finished audiobook as fully listened, whatever position was last stored.
        /// </summary>
        private void OnAudioEnded(long versionInfoId)
        {
            var versionInfo = _versionInfoRepository.GetById(versionInfoId);
            if (versionInfo == null)
            {
                _logService.Warning(Tag, $"Version info is null for id={versionInfoId}");
                return;
            }
            versionInfo.Progress = 100;

            // For a synchrobook the value goes to the linked ebook if there is one; only when
            // there is no linked ebook id is the linked audiobook checked.
            if (versionInfo.IsSynchrobook && versionInfo.LinkedEbookVersionId != null)
            {
                versionInfo.LinkedEbook.Progress = versionInfo.Progress;
                return;
            }
            if (versionInfo.IsSynchrobook && versionInfo.LinkedAudiobookVersionId != null)
            {
                versionInfo.LinkedAudiobook.Progress = versionInfo.Progress;
            }
        }

        /// <summary>
        /// Converts each id's stored position into elapsed seconds across all chapters and then a
        /// rounded-up percentage.
        /// </summary>
        private void OnAudioProgressChanged(IList<long> audiobookIds)
        {
            _logService.Debug(Tag, "Audio progress service start");
            foreach (var audiobookId in audiobookIds)
            {
                _logService.Debug(Tag, $"Audio progress changed for {audiobookId}");
                var versionInfo = _versionInfoRepository.GetById(audiobookId);
                if (versionInfo == null)
                {
                    _logService.Warning(Tag, $"Audiobook is null for id={audiobookId}");
                    // This return leaves the whole method, so ids after a missing record or
                    // position in the same batch are not processed.
                    return;
                }
                if (versionInfo.LastLocalPosition == null)
                {
                    _logService.Warning(Tag, $"Last local position for audiobook with id={audiobookId} is null");
                    return;
                }
                var audioPosition = EpubPosition.decodePosition(versionInfo.LastLocalPosition.Value);
                var chapterDurations = _audioTocRepository.GetTocsForAudioBookId(versionInfo.DocumentId);

                // Chapters before the current one count in full, then the offset inside the
                // current chapter is added: chapters of 100, 200 and 300 seconds with chapterIndex
                // 1 and position 50 give 150 of 600 seconds.
                var passedTimeInSeconds = chapterDurations.Where(x => x.FileIndex < audioPosition.chapterIndex)
                    .Sum(x => x.TotalSeconds);

                passedTimeInSeconds += audioPosition.position;

                var totalDurationInSeconds = chapterDurations.Sum(x => x.TotalSeconds);

                // Guards the division below; an id with no chapter durations gets no progress and
                // no notification.
                if (totalDurationInSeconds == 0) return;

                // Ceiling rounds any partial percent up: 150 of 600 gives 25, while 151 of 600
                // (25.17) gives 26.
                versionInfo.Progress = (int)Math.Ceiling(passedTimeInSeconds * 100 / (totalDurationInSeconds * 1.0));
                if (versionInfo.IsSynchrobook && versionInfo.LinkedEbookVersionId != null)
                {
                    versionInfo.LinkedEbook.Progress = versionInfo.Progress;
                }
                _audioProgressChangedStream.OnNext(audiobookId);
            }
        }


        public IObservable<long> AudioProgressChangedStream => _audioProgressChangedStream.AsObservable();
    }
}
