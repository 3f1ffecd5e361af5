/*
 * Tests the view model that lets a user pick between reading and listening to a publication. Each
 * test builds the view model from a container, usually initializes it with navigation parameters
 * holding an ebook id and an audiobook id, then runs a command or sets a property and checks
 * mocks, flags or events. Buy failures are driven through the add-to-shelf handler mock, and
 * retry-or-stop decisions through the dialog service mock. Events are observed by subscribing to
 * EventsHub streams before acting, and assertions follow Execute directly with no waiting, so the
 * tests rely on each command finishing its work inside Execute.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Events.UiEvents;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Sync.AddToShelf;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.Sync;
using Ralmetra.Player;
using Ralmetra.Shelf.Publication;
using Ralmetra.Shelf.Publication.PresentationMode;
using Realms;

namespace Ralmetra.Tests.Shelf.Publication.PresentationMode
{
    [TestFixture]
    public partial class ChoosePresentationModeViewModelTests
    {
        /// <summary>
        /// Scheduling provider held by the fixture; the same instance is shared by every test.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        /// <summary>
        /// Repository mock that maps remote ids to publications; tests arrange ids 100 (ebook) and
        /// 200 (audiobook) on it.
        /// </summary>
        private Mock<IPublicationRepository> _publicationRepository = null!;
        private Mock<IPublicationWriteRepository> _publicationWriteRepository = null!;
        private Mock<IRealmFactory> _realmFactory = null!;
        private Mock<ITrashWorkflow> _trashWorkflow = null!;
        private Mock<INativeNavigationService> _nativeNavigationService = null!;
        private Mock<ISteadyPublicationCoverModel> _model = null!;
        private Mock<IDialogService> _dialogService = null!;
        private Mock<IConnectivity> _connectivity = null!;
        private Mock<IAddToShelfHandler> _addToShelfHandler = null!;
        private Mock<IRalmetraPlaybackService> _ralmetraPlaybackService = null!;
        /// <summary>
        /// Container passed to every view model constructor.
        /// </summary>
        private IContainer _container = null!;
        /// <summary>
        /// Realm and its fake configuration are both disposed after each test.
        /// </summary>
        private Realm _realm = null!;
        private FakeRealmConfig _fakeRealmConfig = null!;


        [TearDown]
        public void TearDown()
        {
            // The realm is disposed before its configuration, so the configuration is still alive
            // while the realm closes.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void ChoosePresentationModeViewModel_CtorHasNullGuard()
        {
            // Passing null for the container must throw during construction rather than later.
            Assert.Throws<ArgumentNullException>(() =>
            {
                _ = new ChoosePresentationModeViewModel(null);
            });
        }

        [Test]
        public void ChoosePresentationModeViewModel_ModelHasNoValue()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            Assert.IsNull(sut.Model);
            // Before Initialize, Author and Title are empty strings, not null, while Model is
            // null.
            Assert.IsEmpty(sut.Author);
            Assert.IsEmpty(sut.Title);
        }

        [Test]
        public void Author_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.Author, vm =>
            {
                // Each of these property tests passes only if assigning the new value raises
                // PropertyChanged for that property's name.
                vm.Author = "author";
            });
        }

        [Test]
        public void Title_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.Title, vm =>
            {
                vm.Title = "title";
            });
        }

        [Test]
        public void Model_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.Model, vm =>
            {
                vm.Model = _model.Object;
            });
        }

        [Test]
        public void IsOpeningReader_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.IsOpeningReader, vm =>
            {
                vm.IsOpeningReader = true;
            });
        }

        [Test]
        public void IsOpeningPlayer_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.IsOpeningPlayer, vm =>
            {
                vm.IsOpeningPlayer = true;
            });
        }

        [Test]
        public void ActionInProgress_WhenSet_PropertyChangedEventIsRaised()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            // assert
            sut.AssertPropertyChangedWasRaised(vm => vm.ActionInProgress, vm =>
            {
                vm.ActionInProgress = true;
            });
        }

        [Test]
        public void CloseViewCommand_ChoosePresentationModeViewCloseRequestedEvent_IsPublishedWithoutUserChoice()
        {
            // arrange
            var sut = new ChoosePresentationModeViewModel(_container);

            var wasPublished = false;
            // Take(1) ends the subscription after the first event; wasPublished turns true only
            // when that event carries no user choice.
            EventsHub.EventsStream<ChoosePresentationModeViewCloseRequested>().Take(1)
                .Subscribe(res => { wasPublished = !res.UserChoice.HasValue; });
            sut.CloseViewCommand.Execute(null);
            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void ChoosePresentationModeViewModel_Initialize_SetsModel()
        {
            // arrange
            var navigationParameters = CreateSynchrobookNavigationParameters(100, 200);

            // A strict mock throws on any member that is not set up, so the view model may read
            // only Author and Title from it.
            var ebook = new Mock<IPublication>(MockBehavior.Strict); // Important: publication instance should not be used
            ebook.Setup(x => x.Author).Returns("author");
            ebook.Setup(x => x.Title).Returns("title");
            // Id 100 matches the ebook id placed in the navigation parameters, so Initialize finds
            // this publication.
            _publicationRepository.Setup(x => x.GetPublicationByRemoteId(100))
                .Returns(ebook.Object.Some());

            var sut = new ChoosePresentationModeViewModel(_container);

            // act
            sut.Initialize(navigationParameters);

            // assert
            Assert.IsNotNull(sut.Model);
            // Author and Title are copied from the publication found for the ebook id.
            Assert.AreEqual("author", sut.Author);
            Assert.AreEqual("title", sut.Title);
        }

        /// <summary>
        /// Wraps synchrobook parameters (ebook id plus audiobook id) under the key the view model's
        /// Initialize reads, as the Initialize test confirms.
        /// </summary>
        private static NavigationParameters CreateSynchrobookNavigationParameters(long ebookId, long audiobookId)
        {
            var parameters = ChoosePresentationMode.FromLocalSynchrobook(ebookId, audiobookId);

            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("ChoosePresentationMode", parameters);

            return navigationParameters;
        }

        /// <summary>
        /// Same wrapping as the synchrobook helper, but built from a single audiobook id.
        /// </summary>
        private static NavigationParameters CreateAudioNavigationParameters(long audioId)
        {
            var parameters = ChoosePresentationMode.FromLocalAudiobook(audioId);

            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("ChoosePresentationMode", parameters);

            return navigationParameters;
        }


        /// <summary>
        /// With the dialog answering No, a failed buy is attempted once; the check is that the
        /// ebook id 100, not the audiobook id, is the one bought.
        /// </summary>
        [Test]
        public void ChooseReadMode_TriesToBuyEbook_WhenEbookIsNotOnShelf()
        {
            // arrange
            _dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(DialogResult.No));

            _addToShelfHandler
                .Setup(x => x.BuyPublication(It.IsAny<long>()))
                .Returns(Observable.Return(Option.None<Unit, AddToShelfError>(AddToShelfError.ValidationError)));

            var sut = InitializeSutWithRemoteBooks(100, 200);

            // act
            sut.ChooseReadModeCommand.Execute(null);

            // assert
            _addToShelfHandler.Verify(x => x.BuyPublication(100));
        }

        /// <summary>
        /// Runs once per listed error value; every one of them must lead to a message dialog.
        /// </summary>
        [TestCase(AddToShelfError.ValidationError)]
        [TestCase(AddToShelfError.DownloadFileError)]
        [TestCase(AddToShelfError.DownloadCoverError)]
        [TestCase(AddToShelfError.Other)]
        public void
            ChooseReadMode_ShowsMessageToUser_WhenErrorOccuredDuringBuyProcess(AddToShelfError error)
        {
            // arrange
            _addToShelfHandler
                .Setup(x => x.BuyPublication(It.IsAny<long>()))
                .Returns(Observable.Return(Option.None<Unit, AddToShelfError>(error)));

            _dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(DialogResult.No));

            var sut = InitializeSutWithRemoteBooks(100, 200);

            // act
            sut.ChooseReadModeCommand.Execute(null);

            // assert
            _dialogService.Verify(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()));
        }

        [Test]
        public void
            ChooseReadMode_RepeatsBuyProcess_DialogResultIsPositive()
        {
            // arrange
            var count = 0;
            // Outside a setup matcher, It.IsAny returns the enum's default value, so every buy
            // attempt fails with that error.
            _addToShelfHandler
                .Setup(x =>
                    x.BuyPublication(It.IsAny<long>()))
                .Returns(Observable.Return(Option.None<Unit, AddToShelfError>(It.IsAny<AddToShelfError>())));

            // First dialog answers Yes and later ones No. Trace: buy fails, dialog Yes, buy again,
            // fails, dialog No, stop, giving exactly two BuyPublication(100) calls.
            _dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(() =>
                {
                    if (count == 0)
                    {
                        count++;
                        return Observable.Return(DialogResult.Yes);
                    }
                    else
                    {
                        return Observable.Return(DialogResult.No);
                    }
                });

            var sut = InitializeSutWithRemoteBooks(100, 200);

            // act
            sut.ChooseReadModeCommand.Execute(null);

            // assert
            _addToShelfHandler.Verify(x => x.BuyPublication(100), Times.Exactly(2));
        }

        /// <summary>
        /// Builds synchrobook parameters, registers a strict ebook mock under ebookId in the
        /// repository, then initializes the view model.
        /// </summary>
        private ChoosePresentationModeViewModel InitializeSut(long ebookId, long audiobookId)
        {
            var navigationParameters = CreateSynchrobookNavigationParameters(ebookId, audiobookId);

            var ebook = new Mock<IPublication>(MockBehavior.Strict); // Important: publication instance should not be used
            ebook.Setup(x => x.Author).Returns("author");
            ebook.Setup(x => x.Title).Returns("title");
            _publicationRepository.Setup(x => x.GetPublicationByRemoteId(ebookId))
                .Returns(ebook.Object.Some());

            var sut = new ChoosePresentationModeViewModel(_container);

            // act
            sut.Initialize(navigationParameters);

            return sut;
        }

        /// <summary>
        /// Uses the caller's ebook mock for Author and Title but does not register it with the
        /// repository, so the caller must arrange that lookup.
        /// </summary>
        private ChoosePresentationModeViewModel InitializeSut(Mock<IPublication> ebook, long ebookId, long audiobookId)
        {
            var navigationParameters = CreateSynchrobookNavigationParameters(ebookId, audiobookId);

            ebook.Setup(x => x.Author).Returns("author");
            ebook.Setup(x => x.Title).Returns("title");

            var sut = new ChoosePresentationModeViewModel(_container);

            // act
            sut.Initialize(navigationParameters);

            return sut;
        }

        [Test]
        public void ChooseAudioMode_UpdatesInProgressFlags()
        {
            // Arrange
            _addToShelfHandler
                .Setup(x =>
                    x.BuyPublication(It.IsAny<long>()))
                .Returns(Observable.Return(Option.None<Unit, AddToShelfError>(It.IsAny<AddToShelfError>())));

            _dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(DialogResult.No));

            // The returned ebook mock is the one configured with Author and Title by
            // InitializeSut.
            var ebook = SetupStoringUserChoice(100);

            var sut = InitializeSut(ebook, 100, 200);

            // Arranged after Initialize, so only the audio command sees that audiobook 200 is
            // missing.
            _publicationRepository.Setup(x => x.GetPublicationByRemoteId(200))
                .Returns(Option.None<IPublication>()); // No audiobook

            // Act
            sut.ChooseAudioModeCommand.Execute(null);

            // Assert
            Assert.IsTrue(sut.ActionInProgress);
            // After choosing audio, the player flag is on, the reader flag off, and
            // ActionInProgress stays true once Execute returns.
            Assert.IsFalse(sut.IsOpeningReader);
            Assert.IsTrue(sut.IsOpeningPlayer);
        }

        [Test]
        public void ChooseAudioMode_ChoosePresentationModeViewCloseRequestedEvent_IsPublishedWithUserChoice()
        {
            // Arrange
            _addToShelfHandler
                .Setup(x =>
                    x.BuyPublication(It.IsAny<long>()))
                .Returns(Observable.Return(Option.None<Unit, AddToShelfError>(It.IsAny<AddToShelfError>())));

            _dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(DialogResult.No));

            // Arrangement mirrors the flags test; only the assertion differs.
            var ebook = SetupStoringUserChoice(100);

            var sut = InitializeSut(ebook, 100, 200);

            _publicationRepository.Setup(x => x.GetPublicationByRemoteId(200))
                .Returns(Option.None<IPublication>()); // No audiobook

            var wasPublished = false;
            // Subscribed before Execute so the close event published by the command is caught.
            EventsHub.EventsStream<ChoosePresentationModeViewCloseRequested>().Take(1)
                .Subscribe(res =>
                {
                    // wasPublished depends only on the mapped option having a value, which
                    // requires the event to carry a user choice.
                    wasPublished = res.UserChoice.Map(uc => uc == Ralmetra.Mobile.Common.Data.PresentationMode.Audio).HasValue;
                });

            // Act
            sut.ChooseAudioModeCommand.Execute(null);

            // Assert
            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void OnNavigatedFrom_ReleaseModelResources()
        {
            // Arrange
            _model.Setup(x => x.Dispose());

            // Initialize must leave the view model holding the _model mock, since that mock's
            // Dispose is what gets verified.
            var sut = InitializeSut(100, 200);

            // Act
            sut.OnNavigatedFrom(It.IsAny<INavigationParameters>());

            // Assert
            _model.Verify(x => x.Dispose());
        }

        /// <summary>
        /// Hands the repository mock's object to the callback and returns whatever id option it
        /// produces.
        /// </summary>
        private Option<Guid> PopulateRepository(Func<IPublicationRepository, Option<Guid>> action)
        {
            return action.Invoke(_publicationRepository.Object);
        }

        /// <summary>
        /// Confirms ebook 100 was restored from trash and playback was stopped and cleared exactly
        /// once.
        /// </summary>
        private void AssertEbookWasQueued()
        {
            _trashWorkflow.Verify(x => x.RestoreFromTrash(100));
            _ralmetraPlaybackService.Verify(x => x.StopAndClear(), Times.Once);
        }

        /// <summary>
        /// Same check for audiobook 200; StopAndClear must still have been called exactly once
        /// overall.
        /// </summary>
        private void AssertAudiobookWasQueued()
        {
            _trashWorkflow.Verify(x => x.RestoreFromTrash(200));
            _ralmetraPlaybackService.Verify(x => x.StopAndClear(), Times.Once);
        }
    }
}
