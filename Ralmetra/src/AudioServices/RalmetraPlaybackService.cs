using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Ralmetra.Android.AudioPlayer.Services;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// The older app's audiobook playback: Ralmetra.Android.AudioPlayer's Android playback (audio focus, noisy audio, Wi-Fi
    /// lock) with the playing book's document and audiobook, the mapping between a synchrobook's
    /// ebook and audio positions, and the positions kept on both versions and sent to the server.
    /// Audio positions are stored encoded as the file index and the second within it.
    /// </summary>
    public class RalmetraPlaybackService : AndroidPlaybackService, IRalmetraPlaybackService
    {
        private readonly Subject<Unit> _audiobookStop = new Subject<Unit>();
        private IVersionInfo _document;
        private IVersionInfo _audio;
        private OptimizedAudioMeta _mapping;

        public RalmetraPlaybackService(Context context, ILogService logService, IAudioPlayerService audioPlayer, IScheduleProvider scheduleProvider)
            : base(context, logService, audioPlayer, scheduleProvider)
        {
        }

        public Guid BookPositionRequestOwnerId { get; } = Guid.NewGuid();

        public IObservable<Unit> AudiobookStopStream => _audiobookStop.AsObservable();

        public AudioPosition CurrentAudioPosition
        {
            get
            {
                var file = CurrentAudioList?.CurrentAudioFile;
                return file == null ? null : new AudioPosition(Math.Max(file.Number, 0), Math.Max(file.CurrentPosition, 0));
            }
        }

        /// <summary>
        /// Null without a synchrobook's mapping or a playing file.
        /// </summary>
        public EpubPosition CurrentDocumentPosition
        {
            get
            {
                var audioPosition = CurrentAudioPosition;
                return _mapping == null || audioPosition == null ? null : _mapping.MapAudioToEpub(audioPosition.Mp3FileIndex, audioPosition.SecondsOffset);
            }
        }

        public long? EncodedDocumentPosition
        {
            get
            {
                var position = CurrentDocumentPosition;
                return position == null ? (long?)null : EpubPosition.encodeLastPos(position.chapterIndex, position.position);
            }
        }

        /// <summary>
        /// A synchrobook (an ebook with its audiobook) reads the audiobook's stored mapping; an
        /// audiobook alone has none.
        /// </summary>
        public IObservable<Unit> InitializeBooksInfo(IVersionInfo document, IVersionInfo audioBook)
        {
            return Observable.Start(() =>
            {
                _document = document;
                _audio = audioBook;
                _mapping?.Dispose();
                _mapping = document != null && audioBook != null && document.Id != audioBook.Id ? audioBook.OpenAudioMapping() : null;
            });
        }

        public bool IsInitializedWithAudio(IVersionInfo audio)
        {
            return _audio != null && audio != null && _audio.Id == audio.Id;
        }

        public void PlayFromAudioPosition(AudioPosition audioPosition)
        {
            PlayFromPosition(audioPosition.Mp3FileIndex, audioPosition.SecondsOffset);
        }

        public void PlayFromDocumentPosition(EpubPosition documentPosition)
        {
            var audioPosition = _mapping?.MapEpubPosition(documentPosition);
            if (audioPosition != null)
            {
                PlayFromAudioPosition(audioPosition);
            }
        }

        public override void Pause()
        {
            base.Pause();
            SaveAudioPosition();
        }

        public override void Stop()
        {
            SaveAudioPosition();
            base.Stop();
            _audiobookStop.OnNext(Unit.Default);
        }

        public override void StopAndClear()
        {
            base.StopAndClear();
            _document = null;
            _audio = null;
            _mapping?.Dispose();
            _mapping = null;
        }

        /// <summary>
        /// The audiobook keeps its audio position, and a synchrobook's ebook the mapped one, as
        /// the positions last accessed.
        /// </summary>
        public void SaveAudioPosition()
        {
            var audioPosition = CurrentAudioPosition;
            if (_audio == null || audioPosition == null)
            {
                return;
            }
            var repository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();
            SavePosition(repository, _audio, EpubPosition.encodeLastPos((short)audioPosition.Mp3FileIndex, audioPosition.SecondsOffset));
            var documentPosition = EncodedDocumentPosition;
            if (_document != null && _document.Id != _audio.Id && documentPosition.HasValue)
            {
                SavePosition(repository, _document, documentPosition.Value);
            }
        }

        private static void SavePosition(IVersionInfoRepository repository, IVersionInfo version, long position)
        {
            version.LastAccessPosition = position;
            version.LastLocalPosition = position;
            version.LastAccess = DateTime.Now;
            version.LastModificationDate = DateTime.Now;
            repository.Save(version);
        }

        /// <summary>
        /// Saves the positions and sends them to the server at once.
        /// </summary>
        public void SyncAudioToDocument()
        {
            SaveAudioPosition();
            if (_audio == null)
            {
                return;
            }
            var positions = IoCContainer.Instance.Resolve<IBookPositionService>();
            positions.SendPosition(_audio.Id, BookPositionRequestOwnerId, true);
            if (_document != null && _document.Id != _audio.Id)
            {
                positions.SendPosition(_document.Id, BookPositionRequestOwnerId, true);
            }
        }

        public void PauseAndSync()
        {
            Pause();
            SyncAudioToDocument();
        }
    }
}
