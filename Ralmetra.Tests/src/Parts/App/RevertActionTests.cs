using System.Reflection;
using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.IoC;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using Ralmetra.Mobile.Localization;
using Ralmetra.Options.Collection;
using Ralmetra.Shelf;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// A collection removed through its options sheet, behind the undo snack bar, after BookshelfTests'
/// start and full sync.
/// </summary>
public class RevertActionTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

    /// <summary>
    /// The snack bars of each test's own revert handler: the app's, one for the process, keeps the
    /// snack bar service it is first given (the host's, once its player contents are shown).
    /// </summary>
    private static readonly SnackBars Snacks = new SnackBars();

    private readonly BookshelfTests _started = new BookshelfTests();
    private IContainer _container;

    private sealed class SnackBars : ISnackBarService
    {
        public volatile string Message;
        public Action Undo;
        public Action Dismissed;

        public void ShowSnackBar(string message) => ShowSnackBar(message, null, null);

        public void ShowSnackBar(string message, Action onCancel) => ShowSnackBar(message, onCancel, null);

        public void ShowSnackBar(string message, Action onCancel, Action onDismiss)
        {
            (Undo, Dismissed, Message) = (onCancel, onDismiss, message);
        }

        public void DismissSnackBar() => Dismissed?.Invoke();
    }

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        _started.SetUp();
        _container = IoCContainer.Instance;
        _container.RegisterConstant<IRalmetraDialogService>(Ralmetra.Droid.Dialogs.DroidDialogService.Instance);
        _container.RegisterConstant<ISnackBarService>(Snacks);
        _container.RegisterConstant((IRevertActionHandler)Activator.CreateInstance(typeof(RevertActionHandler),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { _container }, null));
        Snacks.Message = null;
    }

    [TearDown]
    public void TearDown()
    {
        _container.Resolve<IPopupNavigation>().PopAllAsync(false).Wait();
        _started.TearDown();
    }

    /// <summary>Removes a new collection through its options sheet; the undo snack bar shows.</summary>
    private (IBookshelfViewModel, Guid) RemoveCollectionThroughItsOptions()
    {
        var collectionId = _container.Resolve<ICollectionService>().CreateCollection("Favourites");
        _container.RegisterType<View>(() => new Ralmetra.Controls.MainScreenTabPage { BindingContext = new object() }, Ralmetra.Constants.Views.DashboardView);
        var main = (MainView)_container.Resolve<Page>(Ralmetra.Constants.Views.MainView);
        main.CurrentPage = main.Children[(int)MainScreenTab.Shelves];
        var bookshelf = (IBookshelfViewModel)((BookshelfTabView)main.CurrentView.ValueOr(() => null)).Bookshelf.BindingContext;

        bookshelf.ShowCollectionOptionsCommand.Execute(bookshelf.Collections.Single(c => c.Shelf.LocalId == collectionId));
        var popups = _container.Resolve<IPopupNavigation>();
        Assert.IsTrue(SpinWait.SpinUntil(() => popups.PopupStack.OfType<CollectionOptionsView>().Any(), Patience));
        var remove = popups.PopupStack.OfType<CollectionOptionsView>().Single().GetVisualTreeDescendants().OfType<Button>()
            .Single(b => b.Text == StringResources.BookshelvesRemoveCollection);
        remove.Command.Execute(remove.CommandParameter);

        Assert.IsTrue(SpinWait.SpinUntil(() => Snacks.Message != null, Patience));
        Assert.AreEqual(StringResources.CollectionRemoved, Snacks.Message);
        return (bookshelf, collectionId);
    }

    private static bool Listed(IBookshelfViewModel bookshelf, Guid collectionId) =>
        bookshelf.Collections.Any(c => c.Shelf.LocalId == collectionId);

    [Test]
    public void RemoveCollection_ShowsTheUndoSnackBar_AndNotUndone_TheCollectionIsGone()
    {
        var (bookshelf, collectionId) = RemoveCollectionThroughItsOptions();

        Snacks.Dismissed();
        Snacks.Undo();

        Assert.IsFalse(Listed(bookshelf, collectionId));
    }

    [Test]
    public void RemoveCollection_Undone_TheCollectionStays()
    {
        var (bookshelf, collectionId) = RemoveCollectionThroughItsOptions();
        Assert.IsFalse(Listed(bookshelf, collectionId));

        Snacks.Undo();

        Assert.IsTrue(Listed(bookshelf, collectionId));
    }
}
