using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.ReaderSettings;
using Ralmetra.Tests.Parts.App;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader settings popup as its XAML builds it, bound to its view model.
/// </summary>
public class ReaderSettingsViewTests
{
    /// <summary>
    /// The reader settings' view model as the popup binds it: the page shown and the close.
    /// </summary>
    private sealed class SettingsModel : IReaderSettingsViewModel, INotifyPropertyChanged
    {
        private SettingsViewType _settingsView;

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsViewType SettingsView
        {
            get => _settingsView;
            set
            {
                _settingsView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SettingsView)));
            }
        }

        public IBasicReaderSettingsViewModel MainReaderSettingsViewModel { get; } = Mock.Of<IBasicReaderSettingsViewModel>();
        public ISettingsListViewModel SettingsListViewModel { get; } = Mock.Of<ISettingsListViewModel>();
        public IReaderSettings Settings { get; } = Mock.Of<IReaderSettings>();
        public ICommand CloseCommand { get; } = Mock.Of<ICommand>(c => c.CanExecute(null));

        public void GoBack()
        {
        }

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
        }
    }

    private SettingsModel _settings;
    private ReaderSettingsView _page;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Common.IPlatformInfo>(p => p.IsDroid));
        IoCContainer.Instance.RegisterConstant(Mock.Of<IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
        IoCContainer.Instance.RegisterConstant(Mock.Of<IAppOrientationService>(o => o.OrientationStream == Observable.Never<ViewportOrientation>()));
        _settings = new SettingsModel();
        _page = new ReaderSettingsView { BindingContext = _settings };
    }

    [Test]
    public void ListChosen_SlidesTheMainSettingsOut_AndTheListIn()
    {
        var width = LayoutInfo.Instance.ScreenWidth;
        Assume.That(width, Is.GreaterThan(0));
        var main = _page.FindByName<ContentView>("MainSettings");
        var list = _page.FindByName<ContentView>("SubSettings");
        Assert.AreEqual((0d, width), (main.TranslationX, list.TranslationX));

        _settings.SettingsView = SettingsViewType.Margin;

        Assert.AreEqual((-width, 0d), (main.TranslationX, list.TranslationX));
    }

    [Test]
    public void OpenedInNightMode_TakesTheNightStyle()
    {
        Mock.Get(_settings.Settings).SetupGet(s => s.Mode).Returns(ViewerMode.Night);

        _ = new Window(_page) { Parent = new Application() };
        _page.SendAppearing();

        Assert.AreSame(_page.Resources["NightPopupStyle"], _page.Resources["PopupStyle"]);
    }

    [Test]
    public void TapBesideTheSettings_ClosesThem()
    {
        _page.SendBackgroundClick();

        Mock.Get(_settings.CloseCommand).Verify(c => c.Execute(null), Times.Once);
    }
}
