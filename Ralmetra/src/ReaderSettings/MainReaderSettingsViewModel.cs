using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font;
using IContainer = Ralmetra.Mobile.IoC.IContainer;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// The main reader settings page: reading mode (Day, Night and Sepia; no Sepia on e-ink
    /// devices), font size within the reader settings' limits, brightness, the app's theme, and
    /// the way to the font, margin, line spacing and alignment lists. Every change goes straight
    /// into the reader settings.
    /// </summary>
    public class MainReaderSettingsViewModel : BindableBase, IBasicReaderSettingsViewModel
    {
        /// <summary>
        /// The brightness shown while none is stored: full.
        /// </summary>
        private const int MaxBrightness = 100;

        private readonly ISubject<SettingsViewType> _navigateToListView = new Subject<SettingsViewType>();

        public MainReaderSettingsViewModel(IContainer container, IReaderSettings settings)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            FontSettings = container.Resolve<IViewerFontSettings>();
            var modes = container.Resolve<IPlatformInfo>().IsSupportedEink
                ? new[] { ViewerMode.Day, ViewerMode.Night }
                : new[] { ViewerMode.Day, ViewerMode.Night, ViewerMode.Sepia };
            ReaderModes = new ObservableCollection<ReaderModeModel>(modes.Select(mode => new ReaderModeModel(mode, mode == settings.Mode)));

            SwitchReaderModeCommand = new DelegateCommand<ReaderModeModel>(SwitchReaderMode);
            IncreaseFontSizeCommand = new DelegateCommand(() => ChangeFontSize(Settings.IncreaseFontSize), () => CanIncreaseFontSize);
            DecreaseFontSizeCommand = new DelegateCommand(() => ChangeFontSize(Settings.DecreaseFontSize), () => CanDecreaseFontSize);
            NavigateToFontListCommand = new DelegateCommand(() => _navigateToListView.OnNext(SettingsViewType.Font));
            NavigateToMarginListCommand = new DelegateCommand(() => _navigateToListView.OnNext(SettingsViewType.Margin));
            NavigateToLineSpacingListCommand = new DelegateCommand(() => _navigateToListView.OnNext(SettingsViewType.LineSpacing));
            NavigateToTextAlignmentListCommand = new DelegateCommand(() => _navigateToListView.OnNext(SettingsViewType.TextAlignment));
            ToggleUseBrightnessCommand = new DelegateCommand(() => UseSystemBrightness = !UseSystemBrightness);
            ToggleUseAppThemeCommand = new DelegateCommand(() => UseAppTheme = !UseAppTheme);
        }

        public ICommand SwitchReaderModeCommand { get; }
        public ObservableCollection<ReaderModeModel> ReaderModes { get; }
        public DelegateCommand IncreaseFontSizeCommand { get; }
        public DelegateCommand DecreaseFontSizeCommand { get; }
        public ICommand NavigateToFontListCommand { get; }
        public ICommand NavigateToMarginListCommand { get; }
        public ICommand NavigateToLineSpacingListCommand { get; }
        public ICommand NavigateToTextAlignmentListCommand { get; }
        public ICommand ToggleUseBrightnessCommand { get; }
        public ICommand ToggleUseAppThemeCommand { get; }

        public IObservable<SettingsViewType> NavigateToListViewStream => _navigateToListView.AsObservable();

        public IReaderSettings Settings { get; }

        public IViewerFontSettings FontSettings { get; }

        public bool UseSystemBrightness
        {
            get => Settings.UseSystemBrightness;
            set
            {
                Settings.SaveUseSystemBrightness(value);
                RaisePropertyChanged();
            }
        }

        public int Brightness
        {
            get => Settings.Brightness.ValueOr(MaxBrightness);
            set
            {
                Settings.UpdateBrightness(value);
                RaisePropertyChanged();
            }
        }

        public bool UseAppTheme
        {
            get => Settings.UseAppTheme;
            set
            {
                Settings.UpdateUseAppTheme(value);
                RaisePropertyChanged();
            }
        }

        public bool CanIncreaseFontSize => Settings.CanIncreaseFontSize;

        public bool CanDecreaseFontSize => Settings.CanDecreaseFontSize;

        public string Margins => Settings.Margins.ToString(CultureInfo.CurrentCulture);

        public string LineSpacing => LineSpacingText(Settings.LineSpacing);

        /// <summary>
        /// A line spacing's number; the book's own spacing (None) shows nothing.
        /// </summary>
        internal static string LineSpacingText(Option<double> lineSpacing) => lineSpacing.Map(spacing => spacing.ToString(CultureInfo.CurrentCulture)).ValueOr(string.Empty);

        public string TextAlignment => Settings.TextAlignment.ToString();

        /// <summary>
        /// While shown, the page follows changes made in the lists.
        /// </summary>
        public void OnAppearing()
        {
            Settings.PropertyChanged -= OnSettingsChanged;
            Settings.PropertyChanged += OnSettingsChanged;
        }

        public void OnDisappearing() => Settings.PropertyChanged -= OnSettingsChanged;

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Margins));
            RaisePropertyChanged(nameof(LineSpacing));
            RaisePropertyChanged(nameof(TextAlignment));
        }

        private void SwitchReaderMode(ReaderModeModel mode)
        {
            Settings.UpdateViewerMode(mode.ReaderMode);
            foreach (var model in ReaderModes)
            {
                model.IsSelected = model.ReaderMode == mode.ReaderMode;
            }
        }

        private void ChangeFontSize(Action change)
        {
            change();
            RaisePropertyChanged(nameof(CanIncreaseFontSize));
            RaisePropertyChanged(nameof(CanDecreaseFontSize));
            IncreaseFontSizeCommand.RaiseCanExecuteChanged();
            DecreaseFontSizeCommand.RaiseCanExecuteChanged();
        }
    }
}
