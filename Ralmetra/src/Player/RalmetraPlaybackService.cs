using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Position;
using Optional;
using Optional.Unsafe;
using AudioPosition = Ralmetra.Core.Audio.AudioPosition;

namespace Ralmetra.Player;

/// <summary>
/// The app's playback over the shared audio player (Ralmetra.Core): which audiobook and ebook play, their
/// saved and synced positions, the sample, and the steps around play, pause and stop that a
/// platform (Ralmetra.Droid's DroidPlaybackService) widens with audio focus and its foreground service.
/// Positions are stored encoded as the audio file index and the second within it.
/// </summary>
public abstract class RalmetraPlaybackService : IRalmetraPlaybackService
{
    /// <summary>How often a playing book's position is sent to the server.</summary>
    private static readonly TimeSpan PositionSendInterval = TimeSpan.FromMinutes(1);

    private readonly IContainer _container;
    private readonly SerialDisposable _periodicalSending = new SerialDisposable();
    private Option<OptimizedAudioMeta> _mapping;

    protected RalmetraPlaybackService(IContainer container)
    {
        _container = container;
        LogService = container.Resolve<ILogService>();
        AudioPlayer = container.Resolve<IAudioPlayerService>();
        BookPositionRequestOwnerId = Guid.NewGuid();
        AudioPlayer.AudioEndedStream.Subscribe(OnAudioEnded);
    }

    /// <summary>
    /// The last file played out (the stream gives the audio list's id, the audiobook's remote id):
    /// AudioEnded names the playing document by its remote id, the audiobook itself if it is gone.
    /// </summary>
    private void OnAudioEnded(long audiobookRemoteId) =>
        AudioPositionEvents.AudioEnded.Publish(PlayingDocumentId.FlatMap(GetPublication)
            .Map(document => document.RemoteId).ValueOr(audiobookRemoteId), audiobookRemoteId);

    private Option<IPublication> GetPublication(Guid id) =>
        _container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance).GetPublicationById(id);

    protected ILogService LogService { get; }

    protected IAudioPlayerService AudioPlayer { get; }

    protected IPositionSyncService PositionSyncService => _container.Resolve<IPositionSyncService>();

    /// <summary>The playing book: its document (ebook, or the audiobook itself) and its audiobook.</summary>
    protected Option<Tuple<Guid, Guid>> PlayingInfo { get; private set; }

    public Guid BookPositionRequestOwnerId { get; }

    public Option<Guid> PlayingDocumentId => PlayingInfo.Map(info => info.Item1);

    public Option<Guid> PlayingAudioId => PlayingInfo.Map(info => info.Item2);

    public Option<IAudioListModel> CurrentAudioList => AudioPlayer.CurrentAudioList.SomeNotNull();

    public Option<IAudioSampleModel> CurrentSample { get; private set; }

    public Option<IAudioFileModel> CurrentAudioFile => CurrentAudioList.FlatMap(list => list.CurrentAudioFile.SomeNotNull());

    public bool PlayOnFocusGain { get; protected set; }

    public IObservable<PlayerState> StateChangeStream => AudioPlayer.StateChangeStream;

    public PlayerState State => AudioPlayer.State;

    public float PlaybackSpeed => AudioPlayer.PlaybackSpeed;

    public IObservable<Unit> JumpListEmptyStream => AudioPlayer.JumpListEmptyStream;

    public IObservable<Unit> JumpElementAddedStream => AudioPlayer.JumpElementAddedStream;

    public IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream => AudioPlayer.RequestForNotReadyFileStream;

    /// <summary>The file that starts playing, each time playback starts.</summary>
    public IObservable<IAudioFileModel> FilePlayingStream => AudioPlayer.StateChangeStream
        .Where(state => state == PlayerState.Playing)
        .Select(_ => CurrentAudioFile.ValueOrDefault())
        .Where(file => file != null);

    public Option<AudioPosition> CurrentAudioPosition =>
        CurrentAudioFile.Map(file => new AudioPosition(Math.Max(file.Number, 0), Math.Max(file.CurrentPosition, 0)));

    public Option<EpubPosition> CurrentDocumentPosition => _mapping.FlatMap(mapping =>
        CurrentAudioPosition.Map(position => mapping.MapAudioToEpub(position.Mp3FileIndex, position.SecondsOffset)).NotNull());

    public Option<long> EncodedDocumentPosition =>
        CurrentDocumentPosition.Map(position => EpubPosition.encodeLastPos(position.chapterIndex, position.position));

    public IObservable<Option<Unit, Exception>> InitializeBooksInfo(Guid documentId, Guid audiobookId)
    {
        return Observable.Start(() =>
        {
            try
            {
                PlayingInfo = Tuple.Create(documentId, audiobookId).Some();
                _mapping = GetPublication(audiobookId)
                    .FlatMap(publication => (publication as IAudiobook).SomeNotNull())
                    .FlatMap(audiobook => _container.Resolve<IPublicationFileService>().OpenAudioMapping(audiobook));
                return Option.Some<Unit, Exception>(Unit.Default);
            }
            catch (Exception e)
            {
                LogService.Error(this, nameof(InitializeBooksInfo), e);
                return Option.None<Unit, Exception>(e);
            }
        });
    }

    public IObservable<Unit> InitializeAudioList(IAudioListModel audioList)
    {
        return Observable.Start(() => AudioPlayer.InitializeAudioList(audioList));
    }

    public void InitSample(IAudioSampleModel sample)
    {
        CurrentSample = sample.Some();
        PlayingInfo = Option.None<Tuple<Guid, Guid>>();
        _mapping = Option.None<OptimizedAudioMeta>();
    }

    public void StopOtherThan(Guid publicationId)
    {
        var playsOther = PlayingInfo.Exists(info => info.Item1 != publicationId && info.Item2 != publicationId)
                         || CurrentSample.HasValue;
        if (playsOther)
        {
            StopAndClear();
        }
    }

    public void StopOtherThan(string sampleUrl)
    {
        var playsOther = PlayingInfo.HasValue
                         || CurrentSample.Exists(sample => sample.File?.LocalFilePath != sampleUrl);
        if (playsOther)
        {
            StopAndClear();
        }
    }

    public IObservable<Unit> TogglePlaybackState()
    {
        if (IsPlaying())
        {
            Pause();
            return Observable.Return(Unit.Default);
        }
        return Play();
    }

    public void TogglePlaybackState(IAudioListModel audioList)
    {
        if (audioList == null)
        {
            return;
        }
        // Only an idle player takes the list; a loaded one keeps playing what it has.
        if (AudioPlayer.State == PlayerState.NotInitialized)
        {
            InitializeAudioList(audioList).Subscribe();
        }
    }

    public IObservable<Unit> Play() => ResumePlayback(wasFocusRegained: false);

    protected IObservable<Unit> ResumePlayback(bool wasFocusRegained) => OnPlay(wasFocusRegained);

    /// <summary>Starts the player; a platform claims audio focus and its service first.</summary>
    protected virtual IObservable<Unit> OnPlay(bool wasFocusRegained)
    {
        return Observable.Start(() =>
        {
            AudioPlayer.Play();
            if (AudioPlayer.IsPlaying())
            {
                StartPeriodicalSendingPosition();
            }
        });
    }

    public void Pause()
    {
        LogService.Debug(this, nameof(Pause));
        OnPause();
        StopPeriodicalSendingPosition();
        SaveAudioPosition();
    }

    protected virtual void OnPause()
    {
        if (AudioPlayer.IsPlaying())
        {
            AudioPlayer.Pause();
        }
    }

    public bool IsPlaying() => AudioPlayer.IsPlaying();

    public void Stop()
    {
        StopPeriodicalSendingPosition();
        SaveAudioPosition();
        OnStop();
    }

    protected virtual void OnStop()
    {
        AudioPlayer.Stop();
    }

    public virtual void StopAndClear()
    {
        Stop();
        AudioPlayer.StopAndClear();
        PlayingInfo = Option.None<Tuple<Guid, Guid>>();
        CurrentSample = Option.None<IAudioSampleModel>();
        _mapping.MatchSome(mapping => mapping.Dispose());
        _mapping = Option.None<OptimizedAudioMeta>();
        PlaybackEvents.PlaybackCleared.Publish();
    }

    public void StopAndClearPosition()
    {
        StopAudioService();
        Stop();
        AudioPlayer.ChangePosition(0, 0);
        PlayingAudioId.FlatMap(GetPublication)
            .MatchSome(publication => publication.SaveLocalPosition(EpubPosition.encodeLastPos(0, 0)));
    }

    public void RequestNextFile() => AudioPlayer.RequestNextFile();

    public void RequestPreviousFile() => AudioPlayer.RequestPreviousFile();

    public void FastForward() => AudioPlayer.FastForward();

    public void FastRewind() => AudioPlayer.FastRewind();

    public void JumpBackward(TimeSpan period) => AudioPlayer.JumpBackward(period);

    public void JumpForward(TimeSpan period) => AudioPlayer.JumpForward(period);

    public void SeekStarted(Option<float> oldPosition) =>
        AudioPlayer.SeekStarted(oldPosition.Match(position => (float?)position, () => null));

    public void SeekToPosition() => AudioPlayer.SeekToPosition();

    public void BackToPreviousPosition() => AudioPlayer.BackToPreviousPosition();

    public void StopSkipping() => AudioPlayer.StopSkipping();

    public void ClearPreviousPositionsList() => AudioPlayer.ClearPreviousPositionsList();

    public IObservable<Unit> ChangePosition(int fileIndex, int position) =>
        Observable.Start(() => AudioPlayer.ChangePosition(fileIndex, position));

    public virtual void PlayFromPosition(int chapterNumber, int position, bool enableJumpBack = false)
    {
        PreparePlayFromPosition();
        if (enableJumpBack)
        {
            // The position left behind goes on the jump list, so BackToPreviousPosition returns there.
            CurrentAudioFile.MatchSome(file => AudioPlayer.SeekStarted(file.CurrentPosition));
        }
        AudioPlayer.PlayFromPosition(chapterNumber, position);
        if (AudioPlayer.IsPlaying())
        {
            StartPeriodicalSendingPosition();
        }
    }

    /// <summary>Runs before a jump to a position starts playing; a platform claims audio focus here.</summary>
    protected virtual void PreparePlayFromPosition()
    {
        PlayOnFocusGain = false;
    }

    public void PlayFromAudioPosition(AudioPosition audioPosition) =>
        PlayFromPosition(audioPosition.Mp3FileIndex, audioPosition.SecondsOffset, enableJumpBack: true);

    public void PlayFromDocumentPosition(EpubPosition documentPosition)
    {
        _mapping.Map(mapping => mapping.MapEpubPosition(documentPosition))
            .NotNull()
            .MatchSome(PlayFromAudioPosition);
    }

    /// <summary>Keeps the audio position on the audiobook, encoded as file index and second.</summary>
    public void SaveAudioPosition()
    {
        var audiobook = PlayingAudioId.FlatMap(GetPublication);
        audiobook.MatchSome(publication => CurrentAudioPosition.MatchSome(position =>
            publication.SaveLocalPosition(EpubPosition.encodeLastPos((short)position.Mp3FileIndex, position.SecondsOffset))));
        PlayingInfo.MatchSome(info =>
        {
            if (info.Item1 != info.Item2)
            {
                GetPublication(info.Item1)
                    .MatchSome(document => EncodedDocumentPosition.MatchSome(document.SaveLocalPosition));
            }
        });
    }

    public void SyncAudioToDocument()
    {
        SaveAudioPosition();
        PlayingInfo.MatchSome(info =>
        {
            PositionSyncService.SendPosition(info.Item2, BookPositionRequestOwnerId, true);
            if (info.Item1 != info.Item2)
            {
                PositionSyncService.SendPosition(info.Item1, BookPositionRequestOwnerId, true);
            }
        });
    }

    public void PauseAndSync()
    {
        Pause();
        SyncAudioToDocument();
    }

    public bool IsAudioReadyToPlay() => CurrentAudioFile.Exists(file => file.IsReadyToPlayback);

    public bool IsPlaybackReady() => !State.HasFlag(PlayerState.NotInitialized) && !State.HasFlag(PlayerState.Faulted);

    public bool IsAudioEnded() =>
        CurrentAudioList.Exists(list => !list.HasNextFile()
                                        && list.CurrentAudioFile != null
                                        && list.CurrentAudioFile.LengthInSeconds > 0
                                        && list.CurrentAudioFile.CurrentPosition >= list.CurrentAudioFile.LengthInSeconds);

    /// <summary>While playing, the position is saved and sent once a minute.</summary>
    protected void StartPeriodicalSendingPosition()
    {
        _periodicalSending.Disposable = Observable.Interval(PositionSendInterval)
            .Subscribe(_ =>
            {
                SaveAudioPosition();
                PlayingInfo.MatchSome(info => PositionSyncService.SendPosition(info.Item2, BookPositionRequestOwnerId, false));
            });
    }

    protected void StopPeriodicalSendingPosition()
    {
        _periodicalSending.Disposable = Disposable.Empty;
    }

    public virtual void ReleaseResource()
    {
        StopPeriodicalSendingPosition();
    }

    public abstract void StopAudioService();

    public abstract void StartAudioService();

    public abstract void ObserveBluetoothConnection();

    public abstract void StopObserveBluetoothConnection();

    public abstract void DropAudioFocus();
}
