/*
 * Tests AudioChapterListModel, which turns an audiobook's chapters into rows and then keeps each
 * row's download state and played flag in step with incoming events. The rows are built from a
 * repository lookup, the download queue and the current audio file. Each test stubs the mocked
 * services, builds the model from the shared container, and then calls LoadChapters, runs a row or
 * model command, or pushes a value into a stubbed stream. It then checks the rows and how often
 * each service was read. Streams a test does not exercise are stubbed as empty observables, and
 * each test disposes the model it creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Analytics;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Players;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;
using Ralmetra.Player;
using Ralmetra.Player.Toc;
using Moq;
using NUnit.Framework;
using Ralmetra.Mobile.Kindle.Db;
using Optional;
using System.Reactive.Linq;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.AvailableFormats.Audio.Model;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player.Common;
using Ralmetra.Player.RecentAudiobooks;
using Ralmetra.Core.AudioPlayer.Model;


namespace Ralmetra.Tests.Player.ToC;

/// <summary>
/// Every test follows one shape: stub what the model reads, construct AudioChapterListModel from
/// _container, act once or twice, then check rows and call counts inside Assert.Multiple so every
/// mismatch in a test is reported together rather than only the first.
/// </summary>
[TestFixture]
public class AudioChapterListModelTests
{
    /// <summary>
    /// The immediate scheduler runs observable callbacks synchronously, so each assertion right
    /// after raising an event or running a command already sees the resulting state.
    /// </summary>
    private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Tests configure and verify these mocks while constructing the model from _container alone,
    /// so each setup and Verify below describes how the model uses the services it obtains from
    /// that container.
    /// </summary>
    private Mock<IRealmFactory> _realmFactory;
    private Mock<IPublicationNotificationService> _notificationService;
    private Mock<IRevertActionHandler> _revertActionHandler;
    private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService;
    private Mock<INativeDialogService> _dialogService;
    private Mock<IAudioDownloadService> _audioDownloadService;
    private FakeRealmConfig _fakeRealmConfig;
    private Mock<INetworkDownloadPermissionHandler> _downloadPermissionHandler;
    private Realms.Realm _realm;
    private Mock<IPublicationRepository> _publicationRepository;
    /// <summary>
    /// Besides being passed to every model, the container is used directly in the open-chapter test
    /// to resolve IAnalyticsService and watch its Events stream for navigation events.
    /// </summary>
    private global::Ralmetra.Mobile.IoC.IContainer _container;

    /// <summary>
    /// The container is disposed first so that nothing it resolved still holds the Realm when the
    /// Realm closes, and the Realm closes before the fake config that backs it is released.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
        _realm.Dispose();

        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// Nothing is set up on the mocks or verified here; both checks run through reflection on the
    /// type handed to the null-guard helpers.
    /// </summary>
    [Test]
    public void AudioChapterListModel_ContainerIsNull_ThrowsArgumentNullException()
    {
        // These checks use reflection to cover every constructor and public method, so a new
        // overload gets null-argument checks without a new test.
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(AudioBookmarksViewModel));
        NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(AudioBookmarksViewModel));
    }

    [Test]
    public void Chapters_LoadChaptersNotCalled_ChaptersListIsEmpty()
    {
        // All three streams are stubbed as empty observables, so any subscription the model makes
        // completes at once and no download, refresh or playing event can reach a row.
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        using var sut = new AudioChapterListModel(
            _container);

        // Count() enumerates Chapters, and zero is expected because this test never asks the model
        // to load an audiobook.
        Assert.AreEqual(0, sut.Chapters.Count());
    }

    [Test]
    public void Chapters_LoadChaptersAudiobookNotFoundInRepo_ReturnsEmptyList()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());
        var audiobookId = Guid.NewGuid();
        // An empty set means no chapter id is queued for download, so queue membership cannot
        // affect any row in this test.
        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        // Option.None is passed as a method group, so Moq calls it on every read and each read of
        // CurrentAudioFile gets a new None.
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        // With the audiobook missing, loading stops before the current audio file is read; the
        // Times.Never check below relies on that early exit.
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(Option.None<IAudiobook>());

        using var sut = new AudioChapterListModel(
            _container);

        // LoadChapters takes only the audiobook id; the lookup it starts is checked below with
        // Times.Once, and the repository answers None for that id.
        sut.LoadChapters(audiobookId);

        // Assert.Multiple collects every failed Verify and assertion inside the block and reports
        // them together when the block ends.
        Assert.Multiple(() =>
        {
            // The download queue is read even when the audiobook is not found, so exactly one read
            // is expected here too.
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Never);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(0, sut.Chapters.Count());
        });
    }

    [Test]
    public void Chapters_LoadChaptersAudiobookFoundInRepo_ReturnsChapters()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        var audiobookId = Guid.NewGuid();
        var audioChapter1Id = Guid.NewGuid();
        var audioChapter2Id = Guid.NewGuid();

        // Concrete AudioChapter objects are used here instead of mocks, so LocalId, Title and
        // FileIndex come straight from these initializer values.
        var audioChapter1 = new AudioChapter
        {
            LocalId = audioChapter1Id,
            Title = "Audio Chapter 1",
            FileIndex = 0
        };
        var audioChapter2 = new AudioChapter
        {
            LocalId = audioChapter2Id,
            Title = "Audio Chapter 2",
            FileIndex = 1
        };
        // The ObservableCollection keeps the array order, which is why First and Last below are
        // expected to map to chapter 1 and chapter 2.
        var audiobook = new Audiobook
        {
            LocalId = audiobookId,
            Chapters = new ObservableCollection<IAudioChapter>(new[] {audioChapter1, audioChapter2})
        };

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        // Some<IAudiobook>() widens the concrete Audiobook to IAudiobook, so the option's type
        // matches what GetAudiobookById returns.
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Some<IAudiobook>());

        using var sut = new AudioChapterListModel(
            _container);

        sut.LoadChapters(audiobookId);

        Assert.Multiple(() =>
        {
            // One read each of the queue, the current file and the repository shows that a single
            // LoadChapters call gathers all three sources once.
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(2, sut.Chapters.Count());
            // The row exposes its source chapter through AudioChapter, while Title is read from
            // the row itself, so both the wrapped chapter and the row's own title are checked.
            Assert.AreEqual(audioChapter1Id, sut.Chapters.First().AudioChapter.LocalId);
            Assert.AreEqual("Audio Chapter 1", sut.Chapters.First().Title);
            Assert.AreEqual(0, sut.Chapters.First().AudioChapter.FileIndex);
            Assert.AreEqual(audioChapter2Id, sut.Chapters.Last().AudioChapter.LocalId);
            Assert.AreEqual("Audio Chapter 2", sut.Chapters.Last().Title);
            Assert.AreEqual(1, sut.Chapters.Last().AudioChapter.FileIndex);
        });
    }

    [Test]
    public void LoadChapters_BookmarkActiveForOneChapter_PlayedIsTrueOnlyForThisChapter()
    {
        // Arrange
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        var audiobookId = Guid.NewGuid();;
        var audioChapter1Id = Guid.NewGuid();
        var audioChapter2Id = Guid.NewGuid();
        // The helper mocks give each chapter its own id, and FileIndex values 0 and 1 keep them in
        // argument order within the audiobook.
        var firstChapter = CreateAudioChapter(audioChapter1Id, "Audio Chapter 1", 0);
        var secondChapter = CreateAudioChapter(audioChapter2Id, "Audio Chapter 2", 1);
        var audiobook = CreateAudiobook(audiobookId, firstChapter, secondChapter);

        // audiobook.Object is already typed as IAudiobook, so Some() yields Option<IAudiobook>
        // without a type argument.
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        // The current file points at the first chapter's id, so only that chapter should be marked
        // as played; the second acts as the control.
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(new AudioRecentFileModel
        {
           AudioFileId = firstChapter.Object.LocalId,
           AudiobookLocalId = audiobookId,
           IsEpub = true
        }.Some<IAudioFileModel>());

        // Act
        using var sut = new AudioChapterListModel(
            _container);
        sut.LoadChapters(audiobookId);

        // Assert
        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(2, sut.Chapters.Count());
            Assert.AreEqual(audioChapter1Id, sut.Chapters.First().AudioChapter.LocalId);
            Assert.AreEqual(audioChapter2Id, sut.Chapters.Last().AudioChapter.LocalId);
            // Chapter 1's LocalId equals the current file's AudioFileId, so it is expected to be
            // played, while chapter 2's id matches nothing and stays unplayed.
            Assert.True(sut.Chapters.First().IsPlayed);
            Assert.False(sut.Chapters.Last().IsPlayed);
        });
    }

    [Test]
    public void Chapters_DownloadEvent_StartDownload_DownloadStateIsDownloadProgress()
    {
        // Passing the Observable.Empty method group makes each read of the property return a fresh
        // empty stream.
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        // A loose mock stands in for the download stream, so the test pushes events itself instead
        // of relying on the download service.
        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        // In Moq the latest setup wins, so this replaces the empty stream set up above.
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        // The download item is built from the audiobook id, the chapter id and an empty format
        // list, and the event raised below carries it to the chapter's row.
        var audioFileDownloadItem = new AudioFileDownloadItem(audiobookId, audioChapterId, Enumerable.Empty<AudioFormatModel>());
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        // No LoadChapters call is made in this test, yet the checks below expect one row and
        // exactly one lookup of audiobookId, and Chapters.First() is read right after
        // construction.
        var sut = new AudioChapterListModel(
            _container);

        // The state is captured before the event so the test can show that the transition came
        // from the event and not from construction.
        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;

        // Raise hands the State info for the chapter's download item to the stream mock as the
        // event payload, and the chapter's row is then expected to be in DownloadProcess.
        downloadEventStreamSubject.Raise(x => x.Subscribe(It.IsAny<IObserver<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>()),
            Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>.State(audioFileDownloadItem));

        Assert.Multiple(() =>
        {
            // Each count staying at one shows that the download event causes no extra read of the
            // queue, the current file or the repository.
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.DownloadProcess, ((IDownloadableModel) sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_DownloadEvent_CompleteDownload_DownloadStateIsDownloaded()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        // As in the start-download test, the loose stream mock takes over from the empty stream
        // set just above, so this test alone decides which download event arrives.
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioFileDownloadItem = new AudioFileDownloadItem(audiobookId, audioChapterId, Enumerable.Empty<AudioFormatModel>());
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;

        // The finished event carries the chapter's id and its download item.
        downloadEventStreamSubject.Raise(x => x.Subscribe(It.IsAny<IObserver<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>()),
            Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>.Finished(audioChapterId, audioFileDownloadItem.Some()));

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            // Finished takes the row from Open straight to Downloaded; no State event is sent
            // before it in this test.
            Assert.AreEqual(DownloadableModelState.Downloaded, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_DownloadEvent_FailDownload_DownloadStateIsOpen()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioFileDownloadItem = new AudioFileDownloadItem(audiobookId, audioChapterId, Enumerable.Empty<AudioFormatModel>());
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;

        // The failure is built from the error code through the helper below, so each code maps to
        // one concrete error instance.
        downloadEventStreamSubject.Raise(x => x.Subscribe(It.IsAny<IObserver<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>()),
            Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>.Failed(audioFileDownloadItem, MapEnumToAudioDownloadError( AudioDownloadError.DownloadErrorCode.NoNetworkError)));

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            // A failed download leaves the row at Open, the same value it had before the event,
            // whereas a Warned event in the next test moves it to Warning.
            Assert.AreEqual(DownloadableModelState.Open, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_DownloadEvent_ErrorDownload_DownloadStateIsWarning()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioFileDownloadItem = new AudioFileDownloadItem(audiobookId, audioChapterId, Enumerable.Empty<AudioFormatModel>());
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;

        // Warned carries the item with a GeneralError wrapped around a placeholder exception, and
        // the expected result is Warning rather than Open.
        downloadEventStreamSubject.Raise(x => x.Subscribe(It.IsAny<IObserver<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>()),
            Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>.Warned(audioFileDownloadItem, MapEnumToAudioDownloadError( AudioDownloadError.DownloadErrorCode.GeneralError)));

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.Warning, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_DownloadStartEvent_RestoreChapterRefreshEvent_DownloadStateIsOpen()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioFileDownloadItem = new AudioFileDownloadItem(audiobookId, audioChapterId, Enumerable.Empty<AudioFormatModel>());
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        // The callback counts repository lookups, so the refresh path can be shown to fetch the
        // audiobook again.
        var requestedAudiobooks = 0;
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some())
            .Callback(() => requestedAudiobooks++);
        // A real Subject is used for the refresh stream, so OnNext below delivers the chapter id
        // synchronously to whatever subscribed to it.
        var refreshStreamSubject = new Subject<Guid>();
        // This setup replaces the empty refresh stream configured at the top of the test, so the
        // model sees refreshStreamSubject instead.
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(refreshStreamSubject);

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;

        // The State event first moves the row into DownloadProcess, so the Open state checked at
        // the end can only come from the refresh that follows.
        downloadEventStreamSubject.Raise(x => x.Subscribe(It.IsAny<IObserver<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>()),
            Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>.State(audioFileDownloadItem));

        // The repository is set up again so the lookup triggered by the refresh returns the same
        // audiobook.
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());
        // The refresh event carries the chapter id and causes the second lookup that the
        // Times.Exactly(2) check expects.
        refreshStreamSubject.OnNext(audioChapterId);

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            // There are two lookups: one when the model is built and one from the refresh
            // notification.
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Exactly(2));
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            // Open after DownloadProcess shows that the refresh event reset the row's download
            // state, alongside the second repository lookup checked above.
            Assert.AreEqual(DownloadableModelState.Open, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_DownloadChapter_DownloadStateIsOpen()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        var downloadEventStreamSubject = new Mock<IObservable<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>>(MockBehavior.Loose);
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(downloadEventStreamSubject.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        // None means no audio is being downloaded when the command runs, and the command is
        // verified below to read this value.
        _audioDownloadService.Setup(x => x.DownloadingAudioId).Returns(Option.None<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());
        // CanDownload lets the download command go ahead without asking the user.
        _downloadPermissionHandler.Setup(x => x.CheckNetworkPermission(audiobookId)).Returns(NetworkPermissionState.CanDownload);
        // The permission prompt returns an empty stream, so no answer ever arrives from it.
        _downloadPermissionHandler
            .Setup(x => x.AskForPermissionToDownloadOnCurrentNetwork(audiobookId, It.IsAny<string>(), It.IsAny<bool>()))
            .Returns(Observable.Empty<NetworkPermissionState>());

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;
        // The download stream mock is never raised in this test, so the move to DownloadProcess
        // comes from executing the row's command, not from a download event.
        sut.Chapters.First().DownloadCommand.Execute(null);

        Assert.Multiple(() =>
        {
            // The command should read the id of the audio being downloaded exactly once.
            _audioDownloadService.Verify(x => x.DownloadingAudioId, Times.Once);
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.DownloadProcess, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void AudioChapterListModelCanDispose()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>);
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>);
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>);

        // Only the three streams are stubbed, with no audiobook lookup or queue configured, and
        // disposal is still expected to complete without throwing.
        var sut = new AudioChapterListModel(
            _container);

        Assert.DoesNotThrow(() => sut.Dispose());
    }

    [Test]
    public void Chapters_FilesPlayingEvent_FilePlaying_ChapterIsPlayed()
    {
        // The playing-file stream is a loose mock, so the test decides when a playing event is
        // raised.
        var audioFilePlayingEvent = new Mock<IObservable<IAudioFileModel>>(MockBehavior.Loose);

        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        // The loose mock replaces the playing-file stream, so the raise below is the only playing
        // event the model can receive.
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(audioFilePlayingEvent.Object);

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        var sut = new AudioChapterListModel(
            _container);

        var audioFileModel = new Mock<IAudioFileModel>();
        // Only the file id is set up; with loose behaviour every other member of the mock returns
        // its default value.
        audioFileModel.Setup(x => x.AudioFileId).Returns(audioChapterId);

        // The raised file model's AudioFileId equals the chapter's LocalId, which is the match
        // expected to set IsPlayed on that row.
        audioFilePlayingEvent.Raise(x => x.Subscribe(It.IsAny<IObserver<IAudioFileModel>>()), audioFileModel.Object);

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            // CurrentAudioFile is None here, so IsPlayed being true can only come from the playing
            // event, not from the current-file read.
            Assert.True(sut.Chapters.First().IsPlayed);
        });

        sut.Dispose();
    }

    [Test]
    public void OpenChapterCommand_ChaptersList_ExecuteForFirstChapter_ChangeStateAgainOpen()
    {
        // ObservableCollection is a non-sealed class with a virtual CollectionChanged event, so
        // Moq can mock it and raise that event further down.
        var chaptersSubject = new Mock<ObservableCollection<IAudioChapter>>(MockBehavior.Loose);

        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        var audiobookId = Guid.NewGuid();
        var audioChapterId = Guid.NewGuid();
        // This extra chapter is never added to the audiobook; it only travels as the payload of
        // the collection event raised below.
        var anotherAudioChapter = CreateAudioChapter(Guid.NewGuid(), "Another Audio Chapter", 0);
        var audioChapter = CreateAudioChapter(audioChapterId, "Audio Chapter 1", 0);
        // Only audioChapter belongs to the audiobook, so the model is expected to show exactly one
        // row.
        var audiobook = CreateAudiobook(audiobookId, audioChapter);

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        var sut = new AudioChapterListModel(
            _container);

        DownloadableModelState stateBeforeEvent = sut.Chapters.First().State;
        // A separate real permission handler is assembled from fakes and real helpers, and its
        // permission prompt is subscribed once with an empty title and false. Its result is not
        // kept, and nothing from it is passed to the model.
        new NetworkDownloadPermissionHandler(new DefaultPopupMobileHandler(Mock.Of<INativeDialogService>(), new ClipboardService(), new ScheduleProvider()),
                new SettingsStorage(new FakeSettingsDataAccess()),
                Mock.Of<IAudioDownloadService>(),
                new SynchronizationStateHandler(
                    Mock.Of<IRealmFactory>(),
                    Mock.Of<ILastBookmarkService>(),
                    Mock.Of<IPublicationRepository>(),
                    Mock.Of<IRefreshHandler<Guid>>(),
                    new PublicationNotificationService(),
                    new ScheduleProvider()),
                new Subject<Unit>())
            .AskForPermissionToDownloadOnCurrentNetwork(audiobookId, "", false)
            .Subscribe();

        // The event is raised on a stand-alone collection mock that the model never sees, so the
        // single loaded chapter stays as it was.
        chaptersSubject.Raise(x => x.CollectionChanged += It.IsAny<NotifyCollectionChangedEventHandler>(),
            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new List<IAudioChapter> { anotherAudioChapter.Object }));
        
        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            
            Assert.AreEqual(Mobile.Common.Events.AnalyticsEvents.Publication.FilePart, sut.Chapters.First().AudioChapter.Title);
        });

        sut.Dispose();
    }

    [Test]
    public void OpenPublicationCommand_ChaptersList_OpenChapter_PublicationIsOpenedWithSpecificChapterId()
    {
        // Given
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);

        Guid audiobookId = Guid.NewGuid();
        Guid audioChapter1Id = Guid.NewGuid();
        Guid audioChapter2Id = Guid.NewGuid();

        var audioChapter1 = CreateAudioChapter(audioChapter1Id, "Audio Chapter 1", 0);
        var audioChapter2 = CreateAudioChapter(audioChapter2Id, "Audio Chapter 2", 1);

        // Only the first row's open command is executed below, so the captured chapter id and the
        // analytics item title are both expected to belong to chapter 1.
        Mock<IAudiobook> audiobook = CreateAudiobook(audiobookId, audioChapter1, audioChapter2);

        // Guid.Empty is the starting value, so the assertion fails if the open command never
        // publishes a chapter.
        Guid chapterPlaybackRequestId = Guid.Empty;
        // It stays null unless a TocItemNavigationRequested event reaches the analytics stream.
        AnalyticsEvents.TocItemNavigationRequested tocItemNavigationRequested = null;

        this._publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        using var sut = new AudioChapterListModel(
            _container);

        // When
        sut.OpenChapterCommand.Subscribe(x => chapterPlaybackRequestId = x.LocalId);

        // Only navigation events are captured; any other analytics events are ignored by this
        // filter.
        _container.Resolve<IAnalyticsService>().Events
            .Where(x => x is AnalyticsEvents.TocItemNavigationRequested)
            .Subscribe(ev => tocItemNavigationRequested = (AnalyticsEvents.TocItemNavigationRequested)ev);

        // Executing the row's own OpenChapterCommand is expected to reach both subscriptions
        // above, the model's command stream and the analytics event filter.
        sut.Chapters.First().OpenChapterCommand.Execute(null);

        // Then
        Assert.Multiple(() =>
        {
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(audioChapter1Id, chapterPlaybackRequestId);

            // If no navigation event arrives, tocItemNavigationRequested stays null and reading
            // Parameters throws, which Assert.Multiple reports as a failure.
            Assert.AreEqual("Audiobook Title", tocItemNavigationRequested.Parameters["title"]);
            Assert.AreEqual("Author", tocItemNavigationRequested.Parameters["author"]);
            Assert.AreEqual(1, tocItemNavigationRequested.Parameters["remote_id"]);
            Assert.AreEqual("Audio Chapter 1", tocItemNavigationRequested.Parameters["item_title"]);

            // Opening a chapter should cancel a pending removal of that chapter's file exactly
            // once.
            _revertActionHandler.Verify(x => x.CancelRemoveAudioFile(audioChapter1Id), Times.Once());
        });
    }

    [Test]
    public void CancelDownloadCommand_ChaptersList_CancelDownloadFirstChapter_ChangeStateToOpen()
    {
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);

        var audiobookId = Guid.NewGuid();
        var audioChapter1Id = Guid.NewGuid();
        var audioChapter2Id = Guid.NewGuid();
        var audioChapter1 = CreateAudioChapter(audioChapter1Id, "Audio Chapter 1", 0);
        var audioChapter2 = CreateAudioChapter(audioChapter2Id, "Audio Chapter 2", 1);
        var audiobook = CreateAudiobook(audiobookId, audioChapter1, audioChapter2);

        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        // A true result from cancelling the removal is what the later state assertions depend on.
        _revertActionHandler
            .Setup(x => x.CancelRemoveAudioFile(It.IsAny<Guid>()))
            .Returns(true);

        var sut = new AudioChapterListModel(
            _container);

        var stateBeforeEvent = sut.Chapters.First().State;
        // The same row first starts a download and then cancels it, so the final Open state
        // reflects the cancel acting on that row.
        sut.Chapters.First().DownloadCommand.Execute(null);
        sut.Chapters.First().CancelDownload.Execute(null);

        Assert.Multiple(() =>
        {
            // Cancelling a download should stop that chapter's download exactly once.
            _audioDownloadService.Verify(x => x.StopDownloadChapter(audioChapter1Id), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.DownloadProcess, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.Open, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void StopDownloadAll_ChaptersListProcessingDownload_ActionStopDownloadCalled()
    {
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);

        Guid audiobookId = Guid.NewGuid();
        Guid audioChapter1Id = Guid.NewGuid();
        Guid audioChapter2Id = Guid.NewGuid();

        var audioChapter1 = CreateAudioChapter(audioChapter1Id, "Audio Chapter 1", 0);
        var audioChapter2 = CreateAudioChapter(audioChapter2Id, "Audio Chapter 2", 1);

        Mock<IAudiobook> audiobook = CreateAudiobook(audiobookId, audioChapter1, audioChapter2);

        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());

        // Here the removal cancel returns false, so no pending removal exists for the chapter.
        _revertActionHandler
            .Setup(x => x.CancelRemoveAudioFile(It.IsAny<Guid>()))
            .Returns(false);

        var sut = new AudioChapterListModel(
            _container);

        var stateBeforeEvent = sut.Chapters.First().State;
        // Here the stop goes through the model's StopAllDownloadCommand rather than through the
        // row's own CancelDownload command.
        sut.Chapters.First().DownloadCommand.Execute(null);
        sut.StopAllDownloadCommand.Execute(null);

        Assert.Multiple(() =>
        {
            // Stopping all downloads is expected to try to cancel a pending removal exactly once.
            _revertActionHandler.Verify(x => x.CancelRemoveAudioFile(It.IsAny<Guid>()), Times.Once);
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.Open, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void DownloadCommandCommand_ChaptersList_DownloadOnlyOnWiFy_NeedPermissionToDownload_ChangeStateAgainOpen()
    {
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);

        Guid audiobookId = Guid.NewGuid();
        Guid audioChapter1Id = Guid.NewGuid();
        Guid audioChapter2Id = Guid.NewGuid();
        var audioChapter1 = CreateAudioChapter(audioChapter1Id, "Audio Chapter 1", 0);
        var audioChapter2 = CreateAudioChapter(audioChapter2Id, "Audio Chapter 2", 1);
        Mock<IAudiobook> audiobook = CreateAudiobook(audiobookId, audioChapter1, audioChapter2);

        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Object.Some());
        // Verifiable with Times.Once records the expected count; the explicit Verify calls below
        // check it.
        _downloadPermissionHandler.Setup(x => x.CheckNetworkPermission(audiobookId)).Verifiable(Times.Once);
        _revertActionHandler
            .Setup(x => x.CancelRemoveAudioFile(It.IsAny<Guid>()))
            .Returns(false);
        _downloadPermissionHandler
            .Setup(x => x.AskForPermissionToDownloadOnCurrentNetwork(audiobookId, It.IsAny<string>(), It.IsAny<bool>()))
            .Verifiable(Times.Once);

        var sut = new AudioChapterListModel(
            _container);

        var stateBeforeEvent = sut.Chapters.First().State;
        sut.Chapters.First().DownloadCommand.Execute(null);

        Assert.Multiple(() =>
        {
            _revertActionHandler.Verify(x => x.CancelRemoveAudioFile(It.IsAny<Guid>()), Times.Once);
            // The network permission should be checked exactly once per download command.
            _downloadPermissionHandler.Verify(x => x.CheckNetworkPermission(audiobookId), Times.Once);
            // Without a Times argument, this Verify passes when the prompt was asked at least
            // once.
            _downloadPermissionHandler.Verify(x => x.AskForPermissionToDownloadOnCurrentNetwork(audiobookId, It.IsAny<string>(), It.IsAny<bool>()));
            Assert.AreEqual(1, sut.Chapters.Count());
            Assert.AreEqual(DownloadableModelState.Open, stateBeforeEvent);
            Assert.AreEqual(DownloadableModelState.Open, ((IDownloadableModel)sut.Chapters.First()).State);
        });

        sut.Dispose();
    }

    [Test]
    public void Chapters_LoadChapters_ReturnsChapters()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        Guid audiobookId = Guid.NewGuid();
        Guid audioChapter1Id = Guid.NewGuid();
        Guid audioChapter2Id = Guid.NewGuid();
        // The chapters are declared as IAudioChapter here, so the array is already
        // IAudioChapter[]; with concrete AudioChapter variables, the array reaches the collection
        // through IEnumerable covariance instead.
        IAudioChapter audioChapter1 = new AudioChapter
        {
            LocalId = audioChapter1Id,
            Title = "Audio Chapter 1",
            FileIndex = 0
        };
        IAudioChapter audioChapter2 = new AudioChapter
        {
            LocalId = audioChapter2Id,
            Title = "Audio Chapter 2",
            FileIndex = 1
        };

        var audiobook = new Audiobook
        {
            LocalId = audiobookId,
            Chapters = new ObservableCollection<IAudioChapter>(new[] {audioChapter1, audioChapter2})
        };

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Some<IAudiobook>());

        var sut = new AudioChapterListModel(
            _container);

        sut.LoadChapters(audiobookId);

        Assert.Multiple(() =>
        {
            _audioDownloadService.Verify(x => x.DownloadQueue, Times.Once);
            _ralmetraPlaybackService.Verify(x => x.CurrentAudioFile, Times.Once);
            _publicationRepository.Verify(x => x.GetAudiobookById(audiobookId), Times.Once);
            Assert.AreEqual(2, sut.Chapters.Count());
            Assert.AreEqual(audioChapter1Id, sut.Chapters.First().AudioChapter.LocalId);
            Assert.AreEqual("Audio Chapter 1", sut.Chapters.First().Title);
            Assert.AreEqual(0, sut.Chapters.First().AudioChapter.FileIndex);
            Assert.AreEqual(audioChapter2Id, sut.Chapters.Last().AudioChapter.LocalId);
            Assert.AreEqual("Audio Chapter 2", sut.Chapters.Last().Title);
            Assert.AreEqual(1, sut.Chapters.Last().AudioChapter.FileIndex);
        });

        sut.Dispose();
    }

    [Test]
    public void ClearView_ClearedDispose_DisposeWithoutErrors()
    {
        _audioDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<Mobile.Sync.Download.DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _notificationService.Setup(x => x.AudioChapterRefreshStream).Returns(Observable.Empty<Guid>());
        _ralmetraPlaybackService.Setup(x => x.FilePlayingStream).Returns(Observable.Empty<IAudioFileModel>());

        Guid audiobookId = Guid.NewGuid();
        Guid audioChapter1Id = Guid.NewGuid();
        Guid audioChapter2Id = Guid.NewGuid();
        IAudioChapter audioChapter1 = new AudioChapter
        {
            LocalId = audioChapter1Id,
            Title = "Audio Chapter 1",
            FileIndex = 0
        };
        IAudioChapter audioChapter2 = new AudioChapter
        {
            LocalId = audioChapter2Id,
            Title = "Audio Chapter 2",
            FileIndex = 1
        };

        var audiobook = new Audiobook
        {
            LocalId = audiobookId,
            Chapters = new ObservableCollection<IAudioChapter>(new[] {audioChapter1, audioChapter2})
        };

        _audioDownloadService.Setup(x => x.DownloadQueue).Returns(new HashSet<Guid>());
        _ralmetraPlaybackService.Setup(x => x.CurrentAudioFile).Returns(Option.None<IAudioFileModel>);
        _publicationRepository.Setup(x => x.GetAudiobookById(audiobookId)).Returns(audiobook.Some<IAudiobook>());

        var sut = new AudioChapterListModel(
            _container);

        sut.LoadChapters(audiobookId);

        // The count is taken before clearing so the test can show the drop from 2 to 0.
        var chaptersNumbersBeforeEvent = sut.Chapters.Count();

        // ClearView is expected to empty the rows and still leave the model in a state that
        // Dispose can handle, which is checked at the end.
        sut.ClearView();

        Assert.Multiple(() =>
        {
            Assert.AreEqual(2, chaptersNumbersBeforeEvent);
            Assert.AreEqual(0, sut.Chapters.Count());
        });

        Assert.DoesNotThrow(() => sut.Dispose());
    }

    /// <summary>
    /// This maps an error code to its matching error instance, using placeholder exceptions where
    /// one is needed. An unknown code throws ArgumentOutOfRangeException so the test fails loudly.
    /// </summary>
    private static AudioDownloadError MapEnumToAudioDownloadError(AudioDownloadError.DownloadErrorCode downloadErrorCode)
    {
        // The fixed codes return static error values, while ProtocolError and GeneralError are
        // built by factory methods that take an exception, here a new one with the text Error. The
        // discard arm catches any value outside the six listed codes, including integers cast to
        // the enum.
        return downloadErrorCode switch
        {
            AudioDownloadError.DownloadErrorCode.MissingAudioDownloadError => AudioDownloadError.MissingAudioDownloadError,
            AudioDownloadError.DownloadErrorCode.NoNetworkError => AudioDownloadError.NoNetworkError,
            AudioDownloadError.DownloadErrorCode.ProtocolError => AudioDownloadError.ProtocolError(new Ralmetra.Core.Comm.Exceptions.ProtocolException("Error")),
            AudioDownloadError.DownloadErrorCode.GeneralError => AudioDownloadError.GeneralError(new Exception("Error")),
            AudioDownloadError.DownloadErrorCode.AlreadyDownloaded => AudioDownloadError.AlreadyDownloadedError,
            AudioDownloadError.DownloadErrorCode.LicenseExpired => AudioDownloadError.LicenseExpired,
            _ => throw new ArgumentOutOfRangeException(nameof(downloadErrorCode))
        };
    }

    /// <summary>
    /// This builds a loose chapter mock with the given values. It is not downloaded and has zero
    /// progress unless the caller says otherwise.
    /// </summary>
    private static Mock<IAudioChapter> CreateAudioChapter(
        Guid localId,
        string title,
        int fileIndex,
        bool isDownloaded = false,
        int downloadProgress = 0)
    {
        // Every helper call in this file passes only id, title and file index, so all chapter
        // mocks start with isDownloaded false and progress 0.
        var m = new Mock<IAudioChapter>(MockBehavior.Loose);
        m.Setup(x => x.LocalId).Returns(localId);
        m.Setup(x => x.Title).Returns(title);
        m.Setup(x => x.FileIndex).Returns(fileIndex);
        m.Setup(x => x.IsDownloaded).Returns(isDownloaded);
        m.Setup(x => x.DownloadProgress).Returns(downloadProgress);
        // A fixed seed makes the durations repeatable, and each read of the property takes the
        // next value from that one generator.
        m.Setup(x => x.TotalSeconds).Returns(new Random(999).Next);
        // The size uses a separately seeded generator, so its values do not follow the duration
        // sequence.
        m.Setup(x => x.Size).Returns(new Random(999999).NextInt64);
        return m;
    }

    /// <summary>
    /// This builds an audiobook mock whose chapter list follows the order of the arguments, so the
    /// first argument becomes the first chapter.
    /// </summary>
    private static Mock<IAudiobook> CreateAudiobook(Guid localId, params Mock<IAudioChapter>[] chapters)
    {
        var m = new Mock<IAudiobook>(MockBehavior.Loose);
        // LocalId is set so the model can match the audiobook to the id that the repository lookup
        // is stubbed with.
        m.Setup(x => x.LocalId).Returns(localId);
        // Select is lazy, so every read of Chapters enumerates the same chapter mocks again rather
        // than creating new ones.
        m.Setup(x => x.Chapters).Returns(chapters.Select(c => c.Object));
        return m;
    }
}
