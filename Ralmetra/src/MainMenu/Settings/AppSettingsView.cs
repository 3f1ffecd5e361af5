using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Optional;
using Ralmetra.I18n;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu.Settings;

/// <summary>
/// The general settings (no XAML), bound to IAppSettingsViewModel: the country and the theme
/// (each opens its sub-settings), the reader's switches and display modes, the audiobook's, the
/// downloads over the mobile network and the Kindle sync (shown where the platform has it, off
/// while it cannot be changed). A switch runs its view model command when the user turns it, so
/// the command's checks and events apply; the view model's value sets it back when refused. The
/// settings page sets the binding context; disposing the view stops it following the view model.
/// </summary>
public class AppSettingsView : ContentView, IDisposable
{
    private readonly List<(string Property, Action Refresh)> _toggles = new();
    private INotifyPropertyChanged _observed;

    public AppSettingsView()
    {
        var country = Choice(StringResources.SettingsCountryHeader, nameof(IAppSettingsViewModel.CurrentCountry), nameof(IAppSettingsViewModel.ChangeCountryCommand));
        country.SetBinding(IsEnabledProperty, nameof(IAppSettingsViewModel.CanChangeCountry));

        var kindleSync = Toggle("SettingsKindleSync", nameof(IAppSettingsViewModel.KindleSyncEnabled), vm => vm.KindleSyncEnabled, vm => vm.ToggleKindleSyncEnabledCommand);
        kindleSync.SetBinding(IsVisibleProperty, nameof(IAppSettingsViewModel.CanShowKindleSyncEnabled));
        kindleSync.SetBinding(IsEnabledProperty, nameof(IAppSettingsViewModel.CanToggleKindleSync));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(20, 10),
                Spacing = 12,
                Children =
                {
                    country,
                    Choice(StringResources.Theme, nameof(IAppSettingsViewModel.Theme), nameof(IAppSettingsViewModel.ToggleThemeCommand)),
                    Toggle("SettingsPageAnimation", nameof(IAppSettingsViewModel.ReaderPageAnimation), vm => vm.ReaderPageAnimation, vm => vm.SwitchPageAnimationSettingCommand),
                    Toggle("SettingsVolumeButtons", nameof(IAppSettingsViewModel.ReaderVolumeButtons), vm => vm.ReaderVolumeButtons, vm => vm.SwitchVolumeButtonsSettingCommand),
                    Toggle("SettingsTwoColumnsInLandscape", nameof(IAppSettingsViewModel.ReaderTwoColumnsInLandscape), vm => vm.ReaderTwoColumnsInLandscape, vm => vm.SwitchColumnNumbersInLandscapeCommand),
                    Toggle("SettingsHyphenation", nameof(IAppSettingsViewModel.ReaderUseHyphenation), vm => vm.ReaderUseHyphenation, vm => vm.SwitchHyphenationCommand),
                    Choice(LocalizedTextExtension.Get("SettingsBookPosition"), $"{nameof(IAppSettingsViewModel.ReaderSettings)}.{nameof(IReaderSettings.BookPositionDisplayMode)}", nameof(IAppSettingsViewModel.ChangePositionDisplayModeCommand)),
                    Choice(null, $"{nameof(IAppSettingsViewModel.ReaderSettings)}.{nameof(IReaderSettings.ChapterLeftDisplayMode)}", nameof(IAppSettingsViewModel.ChangeChapterLeftDisplayModeCommand), StringResources.SettingsRemainingPages),
                    Choice(LocalizedTextExtension.Get("SettingsAudioLeftToPlay"), $"{nameof(IAppSettingsViewModel.AudioSettings)}.{nameof(IAudioSettings.PositionDisplayMode)}", nameof(IAppSettingsViewModel.ToggleAudioLeftToPlayDisplayModeCommand)),
                    Toggle("SettingsAutomaticCarView", nameof(IAppSettingsViewModel.TurnCarModeWhenBtDetected), vm => vm.TurnCarModeWhenBtDetected, vm => vm.ToggleAutomaticCarViewCommand),
                    Toggle("SettingsAllowDownloadOnGsm", nameof(IAppSettingsViewModel.AllowDownloadOnGsm), vm => vm.AllowDownloadOnGsm, vm => vm.ToggleAllowDownloadOnGsmCommand),
                    kindleSync,
                }
            }
        };
    }

    private Option<IAppSettingsViewModel> ViewModel => (BindingContext as IAppSettingsViewModel).SomeNotNull();

    public void Dispose() => Observe(null);

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Observe(BindingContext as INotifyPropertyChanged);
        _toggles.ForEach(toggle => toggle.Refresh());
    }

    private void Observe(INotifyPropertyChanged viewModel)
    {
        if (_observed != null)
        {
            _observed.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _observed = viewModel;
        if (_observed != null)
        {
            _observed.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) =>
        _toggles.Where(toggle => toggle.Property == e.PropertyName).ToList().ForEach(toggle => toggle.Refresh());

    /// <summary>
    /// A setting with a value to change: its title, its current value (filled into the format
    /// where one is given) and a button running the command that changes it.
    /// </summary>
    private static View Choice(string title, string valuePath, string commandPath, string valueFormat = null)
    {
        var value = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };
        value.SetBinding(Label.TextProperty, valuePath, stringFormat: valueFormat);
        var change = new Button { Text = StringResources.SettingsChangeButton };
        change.SetBinding(Button.CommandProperty, commandPath);
        return Row(new VerticalStackLayout { Children = { new Label { Text = title, FontSize = 16 }, value } }, change);
    }

    /// <summary>
    /// A setting that is on or off: its switch shows the view model's value (set again each time
    /// the view model tells that value changed), and turning it runs the command unless the value
    /// already is what the switch shows.
    /// </summary>
    private View Toggle(string titleKey, string valuePath, Func<IAppSettingsViewModel, bool> value, Func<IAppSettingsViewModel, ICommand> command)
    {
        var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
        _toggles.Add((valuePath, () => ViewModel.MatchSome(vm => toggle.IsToggled = value(vm))));
        toggle.Toggled += (_, e) => ViewModel.MatchSome(vm =>
        {
            if (e.Value != value(vm))
            {
                command(vm).Execute(null);
            }
        });
        return Row(new Label { Text = LocalizedTextExtension.Get(titleKey), FontSize = 16, VerticalOptions = LayoutOptions.Center }, toggle);
    }

    private static View Row(View title, View action)
    {
        var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        row.Add(title, 0);
        row.Add(action, 1);
        return row;
    }
}
