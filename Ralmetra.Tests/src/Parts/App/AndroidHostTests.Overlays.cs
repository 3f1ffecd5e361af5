using AndroidHost;
using Microsoft.Maui.Controls;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.Sharing;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Tests.Parts.App;

/// <summary>What the app shows over its page, and what of it takes taps: a snack bar, the system's share chooser, the browser, input-transparent switches.</summary>
public partial class AndroidHostTests
{
    /// <summary>
    /// The bar the app's dialog service puts on the activity's content (a removal's, e.g. Remove files);
    /// not through the app's revert handler, which keeps the snack bar service it is first given.
    /// </summary>
    [Test, Order(32)]
    public void ASnackBarsRevert_ShowsOverTheScreen_AndItsTapReachesTheApp()
    {
        var undone = false;
        Do(() => Ralmetra.Droid.Dialogs.DroidDialogService.Instance.ShowSnackBar(StringResources.RemovedFiles, () => undone = true, () => { }));

        // Seen and tapped in one spell of the main thread, while the bar is up.
        var tapped = false;
        WaitFor(() => tapped = tapped || Do(() => _host.Screen.Render().Contains($"(over the screen)\n  {StringResources.RemovedFiles}\n")
                                                  && _host.Screen.Items.FirstOrDefault(i => i.Text == $"[{StringResources.Revert}]") is { } revert && Tap(revert)), quietSeconds: 0.05);
        Assert.IsTrue(tapped, _host.Screen.Render());
        Assert.IsTrue(undone);
        StringAssert.DoesNotContain(StringResources.RemovedFiles, _host.Screen.Render());
    }

    [Test, Order(33)]
    public void ShareMessage_WithNoAppToSendIt_ShowsTheChoosersNoAppAnswerWithTheText_UntilBack()
    {
        var page = _host.Screen.CurrentPage;
        var link = $"http://{_server.Address}/invite/jan";
        Do(() => IoCContainer.Instance.Resolve<IShareService>().ShareMessage(link));

        StringAssert.Contains($"\n  {link}\n  No apps can perform this action.", _host.Screen.Render());
        Assert.IsFalse(_host.Runtime.IsResumed);
        Do(() => _host.Runtime.Back());
        Assert.AreSame(page, _host.Screen.CurrentPage, _host.Screen.Render());
        Assert.IsTrue(_host.Runtime.IsResumed);
    }

    [Test, Order(33)]
    public void RateNow_WithNoStoreApp_ShowsTheStoresAddressInTheBrowser_UntilBack()
    {
        var page = _host.Screen.CurrentPage;
        Do(() => IoCContainer.Instance.Resolve<Ralmetra.RateApp.IRateAppService>().RateApp());

        StringAssert.Contains("\n  https://play.google.com/store/apps/details?id=", _host.Screen.Render());
        Do(() => _host.Runtime.Back());
        Assert.AreSame(page, _host.Screen.CurrentPage, _host.Screen.Render());
    }

    [Test, Order(34)]
    public void ShelfFilters_TheirInputTransparentSwitches_TakeNoTap()
    {
        OnTheShelvesTab(_ =>
        {
            Do(() => Control(i => i.Text == "[File: filter.png]").Tap());
            Assert.IsInstanceOf<ShelfFiltersView>(_host.Screen.CurrentPage, _host.Screen.Render());

            var switches = Do(() => _host.Screen.Items.Where(i => i.Control is Switch).ToList());
            Assert.AreEqual(_host.Screen.Items.Count(i => i.Control is Button) - 1, switches.Count, _host.Screen.Render());
            Assert.IsTrue(switches.All(i => i.Number == 0 && i.Tap == null), _host.Screen.Render());
            Do(() => Control(i => i.Text == "[Close]").Tap());
        });
    }

    [Test]
    public void SwitchControlRenderer_GivenANewElement_ShowsItsCheckedState()
    {
        var control = Do(() =>
        {
            var renderer = new Ralmetra.Droid.Renderers.SwitchControlRenderer(_host.Runtime.Activity);
            renderer.SetElement(new Ralmetra.Controls.SwitchControl { Checked = true });
            renderer.SetElement(new Ralmetra.Controls.SwitchControl { Checked = false });
            return renderer.Control;
        });

        Assert.IsFalse(control.Checked);
    }

    private static bool Tap(Screen.Item item)
    {
        item.Tap();
        return true;
    }

    /// <summary>Signed in with an audiobook on the shelf, on the main screen's shelves tab; back on the dashboard after, as the earlier tests leave it: the shelf's view model would take the app's later events.</summary>
    private void OnTheShelvesTab(Action<MainView> test)
    {
        SignIn();
        AddAudiobook();
        MainView main = null;
        try
        {
            Do(() => IoCContainer.Instance.Resolve<IAppNavigationService>().ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
            main = (MainView)_host.Screen.CurrentPage;
            Do(() => Control(i => i.Control == main.Children[(int)MainScreenTab.Shelves]).Tap());
            test(main);
        }
        finally
        {
            if (main != null)
                Do(() => main.CurrentPage = main.Children[(int)MainScreenTab.Dashboard]);
            SignOut();
        }
    }
}
