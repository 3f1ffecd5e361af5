/*
 * Drives the reader settings screen: a main page plus four option lists (font, margin, line
 * spacing, text alignment), all built around the one reader settings object taken from the
 * repository. The main page's navigation stream picks which list to show, and each list's own
 * stream leads back to the main page. The visible page is the pair SettingsListViewModel and
 * SettingsView; every navigation method sets the list first and the view type second. Closing or
 * leaving the screen schedules a return to the main page half a second later.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.UI;
using Ralmetra.ViewModels;
using Prism.Commands;
using Ralmetra.ReaderSettings.Font;
using Ralmetra.ReaderSettings.LineSpacing;
using Ralmetra.ReaderSettings.Margin;
using Ralmetra.ReaderSettings.TextAlignment;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// ViewModel dla ekranu ustawień czytania
    /// </summary>
    public class ReaderSettingsViewModel : ViewModelBase, IReaderSettingsViewModel
    {
        #region fields

        /// <summary>
        /// Milliseconds between assigning the list view model and switching SettingsView, so the
        /// two change notifications are raised separately.
        /// </summary>
        private const int TaskDelay = 50;
        /// <summary>
        /// Gap before OnDisappearing resets the page; a close at time t switches back to Main at t
        /// + 500 ms.
        /// </summary>
        private static readonly TimeSpan DisappearingDelay = TimeSpan.FromMilliseconds(500);
        private readonly IViewerNavigationService _viewerNavigationService;
        private readonly IFontListViewModel _fontListViewModel;
        private readonly IMarginListViewModel _marginListViewModel;
        private readonly ILineSpacingListViewModel _lineSpacingListViewModel;
        private readonly ITextAlignmentListViewModel _textAlignmentListViewModel;

        /// <summary>
        /// Current page type; stays Main until the main page's stream asks for a list.
        /// </summary>
        private SettingsViewType _settingsView;
        /// <summary>
        /// List view model for the current page; null while the main page is shown.
        /// </summary>
        private ISettingsListViewModel _settingsListViewModel;

        #endregion

        #region constructors

        /// <summary>
        /// konstruktor
        /// Z konstruktora korzystają Prismowe ViewModelLocatory. 
        /// </summary>
        public ReaderSettingsViewModel(IContainer container)
        {
            this.LogDebug("ctor() started");
            Stopwatch watch = Stopwatch.StartNew();
            // All four lists and the main page get the same Reader object from this repository, so
            // a change made in one is seen by the others.
            ISettingsRepository repository = container.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(RealmHolder.Instance);
            _viewerNavigationService = container.Resolve<IViewerNavigationService>();
            CloseCommand = new DelegateCommand(GoBack);
            Settings = repository.Reader;
            // Only the view type is set here; SettingsListViewModel keeps its default of null.
            SettingsView = SettingsViewType.Main;

            MainReaderSettingsViewModel = new MainReaderSettingsViewModel(container, Settings);
            // The lambda is async, so the stream does not wait for the 50 ms delay in the
            // navigation methods.
            MainReaderSettingsViewModel.NavigateToListViewStream.Subscribe(async viewType =>
            {
                // Only Font, Margin, LineSpacing and TextAlignment navigate; any other value, Main
                // included, does nothing.
                switch (viewType)
                {
                    case SettingsViewType.Font:
                        await NavigateToFontListView();
                        break;
                    case SettingsViewType.Margin:
                        await NavigateToMarginListView();
                        break;
                    case SettingsViewType.LineSpacing:
                        await NavigateToLineSpacingListView();
                        break;
                    case SettingsViewType.TextAlignment:
                        await NavigateToTextAlignmentListView();
                        break;
                }
            });
            _fontListViewModel = new FontListViewModel(container, Settings);
            // The payload of the back stream is ignored; any emission returns to the main page.
            _fontListViewModel.NavigateToBasicSettingsStream.Subscribe((u) => { NavigateToSettingsView(); });
            _marginListViewModel = new MarginListViewModel(container, Settings);
            _marginListViewModel.NavigateToBasicSettingsStream.Subscribe((u) => { NavigateToSettingsView(); });
            _lineSpacingListViewModel = new LineSpacingListViewModel(container, Settings);
            _lineSpacingListViewModel.NavigateToBasicSettingsStream.Subscribe((u) => { NavigateToSettingsView(); });
            _textAlignmentListViewModel = new TextAlignmentListViewModel(container, Settings);
            _textAlignmentListViewModel.NavigateToBasicSettingsStream.Subscribe((u) => { NavigateToSettingsView(); });
            watch.Stop();
            this.LogDebug($"ctor() finished in {watch.ElapsedMilliseconds} ms");
        }
        #endregion

        #region public methods
        public void OnAppearing()
        {
            this.LogDebug("OnAppearing");
            AnalyticsEvents.ScreenShown.Publish("ReaderSettingsView");
            // Lifecycle calls are forwarded only to the main page view model, not to the lists.
            MainReaderSettingsViewModel.OnAppearing();
        }

        public void OnDisappearing()
        {
            this.LogDebug("OnDisappearing");
            MainReaderSettingsViewModel.OnDisappearing();

            // Wymusza z opóźnieniem ustawienie strony na Main.
            Observable.Timer(DisappearingDelay).ObserveOnUI().Subscribe(_ => { NavigateToSettingsView(); });
        }
        #endregion

        #region public properties

        public SettingsViewType SettingsView
        {
            get => _settingsView;
            set => SetProperty(ref _settingsView, value);
        }

        /// <summary>
        /// Created once in the constructor and kept for the life of this view model.
        /// </summary>
        public IBasicReaderSettingsViewModel MainReaderSettingsViewModel { get; }

        public ISettingsListViewModel SettingsListViewModel
        {
            get => _settingsListViewModel;
            set => SetProperty(ref _settingsListViewModel, value);
        }

        public IReaderSettings Settings { get; }

        /// <summary>
        /// komenda ukrywania ekranu
        /// </summary>
        public ICommand CloseCommand { get; }

        #endregion
        #region private methods

        /// <summary>
        /// Clears the list before changing the view type, keeping the rule that the main page has
        /// no list model.
        /// </summary>
        private void NavigateToSettingsView()
        {
            SettingsListViewModel = null;
            SettingsView = SettingsViewType.Main;
        }

        /// <summary>
        /// The list is assigned before the 50 ms wait, so it is already set when SettingsView
        /// becomes Font.
        /// </summary>
        private async Task NavigateToFontListView()
        {
            SettingsListViewModel = _fontListViewModel;
            await Task.Delay(TaskDelay);
            SettingsView = SettingsViewType.Font;
        }

        private async Task NavigateToMarginListView()
        {
            SettingsListViewModel = _marginListViewModel;
            await Task.Delay(TaskDelay);
            SettingsView = SettingsViewType.Margin;
        }

        private async Task NavigateToLineSpacingListView()
        {
            SettingsListViewModel = _lineSpacingListViewModel;
            await Task.Delay(TaskDelay);
            SettingsView = SettingsViewType.LineSpacing;
        }

        private async Task NavigateToTextAlignmentListView()
        {
            SettingsListViewModel = _textAlignmentListViewModel;
            await Task.Delay(TaskDelay);
            SettingsView = SettingsViewType.TextAlignment;
        }

        /// <summary>
        /// Used by CloseCommand. It calls OnDisappearing first, which schedules the reset to Main,
        /// then starts navigation back on the thread pool without awaiting it, so GoBack returns
        /// before the navigation ends.
        /// </summary>
        public void GoBack()
        {
            this.LogDebug("GoBack");
            OnDisappearing();
            Task.Run(async () => { await _viewerNavigationService.GoBackAsync(); });
        }

        #endregion
    }
}
