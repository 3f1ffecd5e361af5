/*
 * Builds and stores an audiobook's table of contents as AudioTocDto rows. SaveMeta turns incoming
 * AudioTocItem entries into rows, and GetAudioToc reads them back as item models marked with their
 * download-queue state. GetAudioTocFiles and GetTotalSecondsOfTocsWithHigherOrEqualIndex derive
 * playback data from the same rows. Dependencies are resolved from the container once, in the
 * constructor, and the container is kept to create item models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public class AudioTocService : IAudioTocService
    {
        private readonly IContainer _container;
        private readonly IAudioFileProvider _audioFileProvider;
        private readonly IAudioTocRepository _audioTocRepository;
        private readonly IAudioFileDownloadService _downloadService;
        private readonly IVersionInfoRepository _versionInfoRepository;

        public AudioTocService(IContainer container)
        {
            _container = container;
            _audioFileProvider = _container.Resolve<IAudioFileProvider>();
            _audioTocRepository = _container.Resolve<IAudioTocRepository>();
            _downloadService = _container.Resolve<IAudioFileDownloadService>();
            _versionInfoRepository = _container.Resolve<IVersionInfoRepository>();
        }

        public IObservable<IEnumerable<IAudioTocItemModel>> GetAudioToc(IVersionInfo audioInfo)
        {
            // Observable.Create defers the work to each subscription and runs it on the
            // subscribing thread; the list is emitted once and the sequence completes, with
            // nothing to cancel.
            return Observable.Create<IEnumerable<IAudioTocItemModel>>(obs =>
            {
                List<AudioFileDownloadItem> queue = _downloadService.GetDownloadQueue(audioInfo.DocumentId).ToList();
                var tocItems = new List<IAudioTocItemModel>();
                var tocs = _audioTocRepository.GetTocsForAudioBookId(audioInfo.DocumentId);
                foreach (var item in tocs)
                {
                    // The row is passed as the constructor argument named "dto", matching the item
                    // model's parameter; the rest are left to the container.
                    var toc = _container.Resolve<IAudioTocItemModel>(new Parameter("dto", item));
                    // Only files not yet downloaded are checked. A file counts as queued when the
                    // queue snapshot holds an item with the same book id and file index.
                    if (toc.IsDownloaded == false)
                        toc.IsInDownloadQueue = queue.FirstOrDefault(x => x.AudioBookId == audioInfo.DocumentId && x.FileIndex == toc.FileIndex) !=
                                                null;
                    tocItems.Add(toc);
                }
                obs.OnNext(tocItems);
                obs.OnCompleted();

                return Disposable.Empty;
            });
        }

        public IObservable<Unit> SaveMeta(long audioId, IEnumerable<AudioTocItem> tocs, long? epubId = null, bool useIndex = false)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Version info is looked up once and used for every file's local path.
                var vInfo = _versionInfoRepository.GetByDocumentId(audioId);
                int index = 0;
                foreach (var toc in tocs)
                {
                    if (useIndex)
                    {
                        // With useIndex the incoming item's Mp3Index is overwritten with its
                        // position, 0, 1, 2 and so on, so the caller's objects change too.
                        toc.Mp3Index = index;
                    }
                    // Each row starts not downloaded at 0% progress. DocumentId is -1 without an
                    // epub id, and the duration is truncated to whole seconds, so 62.9 becomes 62.
                    var dto = new AudioTocDto
                    {
                        DocumentId = epubId ?? -1,
                        AudioBookId = audioId,
                        FileIndex = toc.Mp3Index,
                        LocalFilePath = _audioFileProvider.GetPathForAudioFile(vInfo, toc),
                        IsDownloaded = false,
                        DownloadProgress = 0,
                        TotalSeconds = (int) toc.Duration.TotalSeconds,
                        Title = toc.Title,
                        Size = toc.Size
                    };
                    // Each call inserts new rows; nothing here looks for rows already stored for
                    // the book.
                    _audioTocRepository.InsertToc(dto);
                    index++;
                }

                obs.OnNext(Unit.Default);
                obs.OnCompleted();

                return Disposable.Empty;
            });
        }

        public virtual IEnumerable<IAudioFileModel> GetAudioTocFiles(IVersionInfo audioInfo)
        {
            var queue = new List<AudioFileModel>();
            var tocs = _audioTocRepository.GetTocsForAudioBookId(audioInfo.DocumentId);
            foreach (var toc in tocs)
            {
                // IsReadyToPlayback mirrors the downloaded flag, and files keep the order the
                // repository returns.
                var newFile = new AudioFileModel
                {
                    Number = toc.FileIndex,
                    Title = toc.Title,
                    LocalFilePath = toc.LocalFilePath,
                    IsReadyToPlayback = toc.IsDownloaded,
                    LengthInSeconds = toc.TotalSeconds
                };
                queue.Add(newFile);
            }

            return queue;
        }

        public int GetTotalSecondsOfTocsWithHigherOrEqualIndex(long audioId, int index)
        {
            // Sums the durations of files from the given index on: with files 0, 1 and 2 lasting
            // 100, 200 and 300 seconds, index 1 gives 500. No matching rows gives 0.
            return _audioTocRepository.GetTocsForAudioBookId(audioId)
                .Where(x => x.FileIndex >= index)
                .Sum(x => x.TotalSeconds);
        }
    }
}
