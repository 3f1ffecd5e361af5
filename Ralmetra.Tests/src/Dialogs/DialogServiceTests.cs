/*
 * Checks how a DialogService subclass sends dialog requests through the mocked navigation service.
 * Each Show method returns an observable, and each test pairs how many times NavigateTo is called
 * with whether a subscriber gets a value while its subscription is still open. The fields hold the
 * mocks that the verifications read, and TearDown disposes the container after each test.
 */
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Events;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Tests.Dialogs;

[TestFixture]
public class DialogServiceTests
{
    [Test]
    public async Task DialogService_IsThreadSafe()
    {
        // Twenty tasks each open and dispose one publication-options dialog and one
        // input-collection dialog concurrently, and Interlocked keeps the shared counter's
        // increments from racing.
        var sut = new FakeDialogService();
        var publishedEvents = 0;

        await Task.WhenAll(Enumerable.Range(0, 20).Select(_ => Task.Run(() =>
        {
            using var _ = sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => Interlocked.Increment(ref publishedEvents));
            using var __ = sut.ShowInputCollectionDialog().Subscribe(_ => Interlocked.Increment(ref publishedEvents));
        }))).ConfigureAwait(false);

        // The expected 38 is 40 subscriptions minus two. As the single-threaded tests below also
        // expect, the request that navigates for each dialog kind gets no value, which gives the
        // Times.Exactly(2) check.
        Assert.AreEqual(publishedEvents, 38);
        _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Exactly(2));
    }

    [Test]
    public void ShowInputCollectionDialog_CallsNavigateAsyncOnce()
    {
        var sut = new FakeDialogService();

        var wasPublished = false;

        using (sut.ShowInputCollectionDialog().Subscribe(_ => wasPublished = true))
        {
            // The first request navigates but emits nothing while the dialog stays open.
            Assert.False(wasPublished);

            _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
        }
    }

    [Test]
    public void ShowInputCollectionDialog_WhenCalledTwice_CallsNavigateAsyncOnce()
    {
        var sut = new FakeDialogService();

        var wasPublished1 = false;
        var wasPublished2 = false;

        using (sut.ShowInputCollectionDialog().Subscribe(_ => wasPublished1 = true))
        {
            using (sut.ShowInputCollectionDialog().Subscribe(_ => wasPublished2 = true))
            {
                // A second request of the same kind is expected to get a value at once instead of
                // navigating again, while the first subscriber still has nothing.
                Assert.False(wasPublished1);
                Assert.True(wasPublished2);

                _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
            }
        }
    }

    [Test]
    public void ShowInputCollectionDialog_WhenPublicationOptionsIsOpened_CallsNavigateAsyncTwice()
    {
        var sut = new FakeDialogService();

        var wasPublished1 = false;
        var wasPublished2 = false;

        using (sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => wasPublished1 = true))
        {
            using (sut.ShowInputCollectionDialog().Subscribe(_ => wasPublished2 = true))
            {
                // Opening the input collection dialog while publication options is open is
                // expected to navigate a second time, and neither subscriber gets a value.
                Assert.False(wasPublished1);
                Assert.False(wasPublished2);

                _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Exactly(2));
            }
        }
    }

    [Test]
    public void ShowPublicationsOptions_WhenCalledTwice_CallsNavigateAsyncOnce()
    {
        var sut = new FakeDialogService();

        var wasPublished1 = false;
        var wasPublished2 = false;

        using (sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => wasPublished1 = true))
        {
            using (sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => wasPublished2 = true))
            {
                Assert.False(wasPublished1);
                Assert.True(wasPublished2);

                _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
            }
        }
    }

    [Test]
    public void ShowPublicationsOptions_CallsNavigateAsyncOnce()
    {
        var sut = new FakeDialogService();
        var wasPublished = false;

        using (sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => wasPublished = true))
        {
            Assert.False(wasPublished);

            _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
        }
    }

    [Test]
    public void ShowPublicationsOptions_WhenInputCollectionDialogIsOpened_CallsNavigateAsyncOnce()
    {
        var sut = new FakeDialogService();

        var wasPublished1 = false;
        var wasPublished2 = false;

        using (sut.ShowInputCollectionDialog().Subscribe(_ => wasPublished1 = true))
        {
            using (sut.ShowPublicationOptions(Guid.Empty, FromView).Subscribe(_ => wasPublished2 = true))
            {
                // In the reverse order, publication options after the input collection dialog does
                // not navigate and gets a value at once.
                Assert.False(wasPublished1);
                Assert.True(wasPublished2);

                _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
            }
        }
    }

    [Test]
    public void ShowChoosePresentationMode_CloseView_ChoosePresentationModeViewCloseRequestedIsPublished()
    {
        //arrange
        var sut = new FakeDialogService();
        // The flag is set only for a result without a value, which is the outcome expected when
        // the view is closed.
        var wasPublished = false;

        //act
        using (sut.ShowChoosePresentationMode(PresentationMode.ChoosePresentationMode.FromLocalSynchrobook(100, 200)).Subscribe(result => wasPublished = !result.HasValue))
        {
            // Publishing an empty option on the close-request event acts as dismissing the view,
            // and the popup is then expected to be closed.
            UiEvents.ChoosePresentationModeViewCloseRequested.Publish(Option.None<Mobile.Common.Data.PresentationMode>());

            //assert
            Assert.IsTrue(wasPublished);
            _navigation.Verify(x => x.ClosePopup(It.IsAny<string>()));
        }
    }

    [Test]
    public void ShowMessage_WhenChoosePresentationModeIsOpened_CallsNavigateAsyncTwice()
    {
#pragma warning disable S103 // Lines should not be too long
        // It.IsAny outside a Moq setup only returns the type's default, so both numeric arguments
        // here are zero.
        var choosePresentationMode = PresentationMode.ChoosePresentationMode.FromRemote(It.IsAny<long>(),It.IsAny<long>(), Option.None<string>(), Option.None<string>(), Option.None<string>());
        var messageDialogModel = new Mock<IMessageDialogModel>();
        // The message model's result stream emits Positive at once, yet the subscriber is still
        // expected to see nothing while the dialog is open.
        messageDialogModel.Setup(x => x.ResultStream).Returns(Observable.Return(Ralmetra.Dialogs.Results.DialogResult.Positive));
        var sut = new FakeDialogService();

        var wasPublished1 = false;
        var wasPublished2 = false;

        using (sut.ShowChoosePresentationMode(choosePresentationMode).Subscribe(_ => wasPublished1 = true))
        {
            using (sut.ShowMessage(messageDialogModel.Object).Subscribe(_ => wasPublished2 = true))
            {
                Assert.False(wasPublished1);
                Assert.False(wasPublished2);

                // Unlike two dialogs of the same kind, a message shown over the presentation-mode
                // chooser is expected to navigate again.
                _navigation.Verify(x => x.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Exactly(2));
            }
        }
#pragma warning restore S103 // Lines should not be too long
    }

    [TearDown]
    public void TearDown()
    {
        // Runs after every test so each test gets a fresh container.
        _container.Dispose();
    }

    private const string FromView = "FromView";
    private Mobile.IoC.DryIoc.DryIocAdapter _container;
    private Mock<IRevertActionHandler> _revertActionHandler;
    private Mock<ISnackBarService> _snackBarService;
    private Mock<ICollectionService> _collectionService;
    private Mock<IRealmFactory> _realmFactory;
    private Mock<Mopups.Interfaces.IPopupNavigation> _popupNavigation;
    private Mock<IAppNavigationService> _navigation;

    /// <summary>
    /// Gives the snack-bar and toast members empty bodies, so the tests only exercise the
    /// navigation path.
    /// </summary>
    private class FakeDialogService : DialogService
    {
        public override void DismissSnackBar()
        {
        }

        protected override void ShowSnackBar(string message, Option<Action> onCancel, Option<Action> onDismiss)
        {
        }

        public override void ShowToast(string message)
        {
        }
    }
}
