using Microsoft.Maui.Controls;
using Mopups.Pages;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;

namespace Ralmetra.Tests.Parts.App;

public partial class AndroidHostTests
{
    [Test, Order(30)]
    public void Back_ClosesAPopupFirst_ThenReturnsFromThePickedTabToTheDashboard()
    {
        SignIn();
        try
        {
            var navigation = IoCContainer.Instance.Resolve<IAppNavigationService>();
            Do(() => navigation.ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
            var main = (MainView)_host.Screen.CurrentPage;
            // The tabs' history stands from earlier tests: the dashboard is visited last before the test picks its tab.
            Do(() => Control(i => i.Control == main.Children[(int)MainScreenTab.Catalogue]).Tap());
            Do(() => Control(i => i.Control == main.Children[(int)MainScreenTab.Dashboard]).Tap());
            Do(() => Control(i => i.Control == main.Children[(int)MainScreenTab.Search]).Tap());
            IoCContainer.Instance.RegisterType<Page>(() => new PopupPage(), nameof(PopupPage));
            Do(() => navigation.NavigateTo(nameof(PopupPage)).Subscribe());
            Assert.IsInstanceOf<PopupPage>(_host.Screen.CurrentPage);

            Do(() => _host.Runtime.Back());
            Assert.AreSame(main, _host.Screen.CurrentPage, _host.Screen.Render());
            Assert.AreSame(main.Children[(int)MainScreenTab.Search], main.CurrentPage);

            Do(() => _host.Runtime.Back());
            Assert.AreSame(main.Children[(int)MainScreenTab.Dashboard], main.CurrentPage, _host.Screen.Render());
            Assert.IsFalse(_host.Runtime.Activity.IsFinishing);
        }
        finally
        {
            SignOut();
        }
    }

    /// <summary>
    /// A moment after the shelf's options sheet of a book opens, its hint shows over the screen: the
    /// first back puts the hint away, as the sheet asks, and the next closes the sheet.
    /// </summary>
    [Test, Order(31)]
    public void Back_OnTheShelfsOptionsSheet_PutsItsHintAwayFirst_ThenClosesTheSheet()
    {
        OnTheShelvesTab(main =>
        {
            Do(() => Control(i => i.Text == "[⋮]").Tap());
            Assert.IsTrue(WaitFor(() => _host.Screen.Render().Contains("(over the screen)")), _host.Screen.Render());

            Do(() => _host.Runtime.Back());
            Assert.IsInstanceOf<Ralmetra.Options.Publication.PublicationOptionsView>(_host.Screen.CurrentPage);
            StringAssert.DoesNotContain("(over the screen)", _host.Screen.Render());
            Do(() => _host.Runtime.Back());
            Assert.AreSame(main, _host.Screen.CurrentPage, _host.Screen.Render());
        });
    }
}
