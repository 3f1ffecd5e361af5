using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.ViewModels;

namespace Ralmetra.MainMenu.Settings
{
    /// <summary>
    /// The theme list of the settings: the system's, light and dark, the stored one selected.
    /// Choosing one stores it in the account settings, whose change event makes the app apply it
    /// and moves the selection here.
    /// </summary>
    public class ChangeThemeViewModel : ViewModelBase, IChangeThemeViewModel
    {
        private readonly ISettingsReader _settingsReader;
        private readonly ISettingsWriter _settingsWriter;
        private readonly IDisposable _themeChangedSubscription;

        public ChangeThemeViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _settingsReader = container.Resolve<ISettingsReader>();
            _settingsWriter = container.Resolve<ISettingsWriter>();

            Modes = new[]
            {
                new SelectableItem<UITheme>(UITheme.System, StringResources.ThemeSystem),
                new SelectableItem<UITheme>(UITheme.Light, StringResources.ThemeLight),
                new SelectableItem<UITheme>(UITheme.Dark, StringResources.ThemeDark, true),
            };
            SelectStoredTheme();
            _themeChangedSubscription = EventsHub.EventsStream<AccountSettingsEvents.ThemeModeChanged>()
                .Subscribe(_ => SelectStoredTheme());

            ModeSelectedCommand = new DelegateCommand<SelectableItem<UITheme>>(OnModeSelected);
        }

        public IEnumerable<SelectableItem<UITheme>> Modes { get; }

        public ICommand ModeSelectedCommand { get; }

        private void OnModeSelected(SelectableItem<UITheme> selected)
        {
            if (selected == null || selected.IsSelected)
            {
                return;
            }

            _settingsWriter.WriteSettings(s => s.UpdateTheme(selected.Item));
        }

        private void SelectStoredTheme()
        {
            var current = _settingsReader.GetSettings(s => s.Theme);
            foreach (var mode in Modes)
            {
                mode.IsSelected = mode.Item == current;
            }
        }

        public void Dispose()
        {
            _themeChangedSubscription.Dispose();
        }
    }
}
