/*
 * Tests how SynchrobookModel's download state changes, for each pairing of presentation mode
 * (ebook or audio) with the mock the model is built on. Each test gets linked ebook and audiobook
 * mocks from PublicationMockFactory and sets progress or a local id on the mock of the chosen
 * format. It then stubs the remaining publication getters through PrepareForSut, builds the model
 * with CreateSut and calls one handler. Setup and TearDown give every test a fresh DI container
 * that holds a platform-info mock. The assertions check only the resulting State.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Shelf.Publication;

[TestFixture]
public class SynchrobookModelTests
{
    /// <summary>
    /// Recreated in Setup for each test, and HideAudiobooks is its only stubbed getter.
    /// </summary>
    private Mock<IPlatformInfo> _platformInfo;
    private IContainer _container;

    [SetUp]
    public void Setup()
    {
        _platformInfo = new Mock<IPlatformInfo>();
        // Outside a setup expression, Moq's It.IsAny<bool>() just evaluates to default(bool), so
        // this getter returns false.
        _platformInfo.SetupGet(x => x.HideAudiobooks).Returns(It.IsAny<bool>());

        // A new container per test, passed to IoCContainer.ConfigureContainer only after the mock
        // is registered, so the mock is already in the container when it is handed over.
        _container = new DryIocAdapter();
        _container.RegisterConstant(_platformInfo.Object);
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown()
    {
        // Disposing here pairs with the container built in Setup, so no registration carries over
        // from one test to the next.
        _container.Dispose();
    }

    [Test]
    public void OnRemovedFromDownloadQueue_UpdatesStateToNotFinishedDownload_ForEbookWhenChosenFormatIsEpub()
    {
        //Arrange
        Mock<IEbook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Ebook, false, false).EbookMock;
        // A progress of 50 is partway, neither none nor complete, and the test expects the handler
        // to turn that into NotFinishedDownload.
        publication.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(publication);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnRemovedFromDownloadQueue();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }

    [Test]
    public void OnRemovedFromDownloadQueue_UpdatesStateToNotFinishedDownload_ForAudiobookWhenChosenFormatIsEpub()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Ebook, false, false);
        // Progress goes on the ebook mock because the chosen format is Ebook, but the model is
        // built from the audiobook mock, so the expected state relies on the factory linking both
        // mocks as one synchrobook.
        ebook.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(audiobook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(audiobook);

        //Act
        sut.OnRemovedFromDownloadQueue();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }

    [Test]
    public void OnRemovedFromDownloadQueue_UpdatesStateToNotFinishedDownload_ForEbookWhenChosenFormatIsAudio()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Audio, false, false);
        // The mirror of the Epub case: Audio is chosen, so progress is set on the audiobook mock,
        // while the model is built from the ebook mock.
        audiobook.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(ebook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(ebook);

        //Act
        sut.OnRemovedFromDownloadQueue();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }
    
    [Test]
    public void OnRemovedFromDownloadQueue_UpdatesStateToNotFinishedDownload_ForAudiobookWhenChosenFormatIsAudio()
    {
        //Arrange
        Mock<IAudiobook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Audio, false, false).AudiobookMock;
        // Here the chosen format and the model's own mock are the same, so progress and the model
        // share one mock.
        publication.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(publication);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnRemovedFromDownloadQueue();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }
    
    [Test]
    public void OnErrorHandled_UpdatesStateToNotFinishedDownload_ForEbookWhenChosenFormatIsEpub()
    {
        //Arrange
        Mock<IEbook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Ebook, false, false).EbookMock;
        // The arrangement matches the queue-removal test for the same format; only the handler
        // called afterwards differs.
        publication.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(publication);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnErrorHandled();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }

    [Test]
    public void OnErrorHandled_UpdatesStateToNotFinishedDownload_ForAudiobookWhenChosenFormatIsEpub()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Ebook, false, false);
        // As in the queue-removal counterpart, the chosen format's ebook mock carries the
        // progress, not the audiobook mock the model wraps.
        ebook.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(audiobook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(audiobook);

        //Act
        sut.OnErrorHandled();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }

    [Test]
    public void OnErrorHandled_UpdatesStateToNotFinishedDownload_ForEbookWhenChosenFormatIsAudio()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Audio, false, false);
        // Progress sits on the audiobook because Audio is the chosen format, even though the model
        // is built from the ebook mock.
        audiobook.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(ebook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(ebook);

        //Act
        sut.OnErrorHandled();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }
    
    [Test]
    public void OnErrorHandled_UpdatesStateToNotFinishedDownload_ForAudiobookWhenChosenFormatIsAudio()
    {
        //Arrange
        Mock<IAudiobook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Audio, false, false).AudiobookMock;
        publication.SetupGet(x => x.DownloadProgress).Returns(50);
        PrepareForSut(publication);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnErrorHandled();

        //Assert
        Assert.AreEqual(DownloadableModelState.NotFinishedDownload, sut.State);
    }    
    
    [Test]
    public void OnRemovedFromDownloadQueueWithRemovingList_UpdatesStateToNotDownloaded_ForEbookWhenChosenFormatIsEpubAndCurrentlyRemoving()
    {
        //Arrange
        Mock<IEbook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Ebook, false, false).EbookMock;
        PrepareForSut(publication);
        Guid expectedLocalId = Guid.NewGuid();
        // This must follow PrepareForSut, which also stubs LocalId; Moq uses the latest setup for
        // a getter, so reversing the order would replace expectedLocalId with the default value.
        publication.SetupGet(x => x.LocalId).Returns(expectedLocalId);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnRemovedFromDownloadQueue(new HashSet<Guid>(){expectedLocalId});

        //Assert
        Assert.AreEqual(DownloadableModelState.NotDownloaded, sut.State);
    }

    [Test]
    public void OnRemovedFromDownloadQueueWithRemovingList_UpdatesStateToNotDownloaded_ForAudiobookWhenChosenFormatIsEpubAndCurrentlyRemoving()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Ebook, false, false); 
        
        Guid expectedLocalId = Guid.NewGuid();
        // The id goes on the ebook, the chosen format, and PrepareForSut below stubs only the
        // audiobook, so this setup is not overridden.
        ebook.SetupGet(x => x.LocalId).Returns(expectedLocalId);
        
        PrepareForSut(audiobook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(audiobook);

        //Act
        sut.OnRemovedFromDownloadQueue(new HashSet<Guid>(){expectedLocalId});

        //Assert
        Assert.AreEqual(DownloadableModelState.NotDownloaded, sut.State);
    }

    [Test]
    public void OnRemovedFromDownloadQueueWithRemovingList_UpdatesStateToNotDownloaded_ForEbookWhenChosenFormatIsAudioAndCurrentlyRemoving()
    {
        //Arrange
        (Mock<IEbook> ebook, Mock<IAudiobook> audiobook) =
            PublicationMockFactory.CreateSynchrobookMocks(PresentationMode.Audio, false, false);
        
        Guid expectedLocalId = Guid.NewGuid();
        // The id is set on the audiobook, the chosen format, while PrepareForSut and the model use
        // the ebook mock.
        audiobook.SetupGet(x => x.LocalId).Returns(expectedLocalId);
        
        PrepareForSut(ebook);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(ebook);

        //Act
        sut.OnRemovedFromDownloadQueue(new HashSet<Guid>(){expectedLocalId});

        //Assert
        Assert.AreEqual(DownloadableModelState.NotDownloaded, sut.State);
    }
    
    [Test]
    public void OnRemovedFromDownloadQueueWithRemovingList_UpdatesStateToNotDownloaded_ForAudiobookWhenChosenFormatIsAudioAndCurrentlyRemoving()
    {
        //Arrange
        Mock<IAudiobook> publication = PublicationMockFactory
            .CreateSynchrobookMocks(PresentationMode.Audio, false, false).AudiobookMock;
        PrepareForSut(publication);
        Guid expectedLocalId = Guid.NewGuid();
        // Set after PrepareForSut for the same reason as in the Epub case: the latest LocalId
        // setup is the one the model reads.
        publication.SetupGet(x => x.LocalId).Returns(expectedLocalId);
        Ralmetra.Shelf.Publication.SynchrobookModel sut = CreateSut(publication);

        //Act
        sut.OnRemovedFromDownloadQueue(new HashSet<Guid>() { expectedLocalId });

        //Assert
        Assert.AreEqual(DownloadableModelState.NotDownloaded, sut.State);
    }
    
    /// <summary>
    /// Stubs the identity and content getters that the model may read; tests call it on the mock
    /// passed to CreateSut, and their own setups for the same getters must come afterwards.
    /// </summary>
    private void PrepareForSut<T>(Mock<T> publication) where T : class, IPublication
    {
        // Each It.IsAny<T>() here is evaluated as a plain value, so these getters return their
        // type's default, not arbitrary data.
        publication.SetupGet(x => x.LocalId).Returns(It.IsAny<Guid>());
        publication.SetupGet(x => x.RemoteId).Returns(It.IsAny<long>());
        publication.SetupGet(x => x.HasAudioContentOnShelf).Returns(It.IsAny<bool>());
        publication.SetupGet(x => x.HasTtsContent).Returns(It.IsAny<bool>());
        publication.SetupGet(x => x.HasEbookContentOnShelf).Returns(It.IsAny<bool>());
        // Returns an empty Option rather than null, so code that reads SynchrobookFormats gets a
        // valid Option with no value.
        publication.SetupGet(x => x.SynchrobookFormats).Returns(Option.None<ISynchrobookFormats>());
    }

    /// <summary>
    /// Wraps whichever mock the test passes, ebook or audiobook, and supplies the cover service as
    /// a Mock.Of loose mock, which returns defaults for any member the model calls.
    /// </summary>
    private static Ralmetra.Shelf.Publication.SynchrobookModel CreateSut<T>(Mock<T> publication) where T : class, IPublication
    {
        // The state the tests assert comes from the handler being called, not from the
        // constructor.
        return new Ralmetra.Shelf.Publication.SynchrobookModel(publication.Object, Mock.Of<Ralmetra.Publication.ICoverService>());
    }
}
