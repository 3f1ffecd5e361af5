using Microsoft.Maui.Controls;
using Prism;
using Prism.Ioc;
using Ralmetra.Constants;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Player.Toc;
using Ralmetra.Theme;
using MauiAppTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace Ralmetra.Tests.Parts.App;

public class AppPagesTests
{
    private Ralmetra.App _app;

    /// <summary>
    /// Registers what the Android head's initializer gives the pages: the platform's facts.
    /// </summary>
    private class Platform : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            IoCContainer.Instance.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
            IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.ICountryService>());
            IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Common.Platform.IDatabasePathProvider>());
        }
    }

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _app = new Ralmetra.App(new Platform());
        Application.Current = _app;
    }

    [TearDown]
    public void TearDown()
    {
        AppTheme.ThemeFor(UITheme.Light);
        Application.Current = null;
    }

    [Test]
    public void PageFromXaml_TakesTheAppsStylesAndLocalizedTexts()
    {
        var view = new AudioUpdateView();

        var labels = ((StackLayout)view.Content).Children.OfType<Label>().ToList();
        Assert.AreEqual(StringResources.Lector, labels[0].Text);
        Assert.AreSame(_app.Resources["PrimaryLabel"], labels[1].Style);
        Assert.AreEqual(LightColors.PrimaryLabelTextColor, labels[1].TextColor);
    }

    [Test]
    public void ViewsFromXaml_Build()
    {
        Assert.DoesNotThrow(() => new DeleteAccountView());
    }

    [Test]
    public void NavigateToInitialPage_ShowsTheWelcomeScreenAloneInTheAppsWindow()
    {
        var welcome = new ContentPage();
        IoCContainer.Instance.RegisterType<Page>(() => welcome, Ralmetra.Constants.Views.WelcomeView);

        _app.NavigateToInitialPage();

        var navigation = (NavigationPage)((Window)((Microsoft.Maui.IApplication)_app).CreateWindow(null)).Page;
        Assert.AreSame(welcome, navigation.CurrentPage);
        Assert.AreEqual(1, navigation.Navigation.NavigationStack.Count);
    }

    [Test]
    public void ThemeFor_Dark_PagesTakeTheDarkColors()
    {
        AppTheme.ThemeFor(UITheme.Dark);
        var view = new AudioUpdateView();

        Assert.IsFalse(AppTheme.Current.IsLight);
        Assert.AreEqual(MauiAppTheme.Dark, _app.UserAppTheme);
        Assert.AreEqual(DarkColors.PrimaryLabelTextColor, ((StackLayout)view.Content).Children.OfType<Label>().ElementAt(1).TextColor);
    }
}
