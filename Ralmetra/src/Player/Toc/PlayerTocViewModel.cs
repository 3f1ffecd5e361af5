using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Optional;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// The player's table of contents: chapter and bookmark tabs, and an update tab while another
    /// lector of the book is offered. Updating to that lector closes the table.
    /// </summary>
    public class PlayerTocViewModel : BindableBase, IPlayerTocViewModel
    {
        private readonly IAudioDownloadService _audioDownloadService;
        private readonly Subject<Unit> _close = new Subject<Unit>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly SelectableItem<PlayerTocTab> _updateTab = new SelectableItem<PlayerTocTab>(PlayerTocTab.Update, StringResources.Update, true);
        private readonly ObservableCollection<SelectableItem<PlayerTocTab>> _tocTabs;
        private readonly ObservableCollection<IAudioTab> _tabs;
        private SelectableItem<PlayerTocTab> _selectedTab;
        private string _title;
        private int _position;
        private bool _isDownloading;
        private Guid _audiobookId;

        public PlayerTocViewModel(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            _audioDownloadService = container.Resolve<IAudioDownloadService>();
            AudioChapterList = container.Resolve<IAudioChapterListModel>();
            BookmarksList = container.Resolve<IAudioBookmarksViewModel>();
            AudioUpdateViewModel = container.Resolve<IAudioUpdateViewModel>();
            _tocTabs = new ObservableCollection<SelectableItem<PlayerTocTab>>
            {
                new SelectableItem<PlayerTocTab>(PlayerTocTab.Toc, StringResources.TocTab),
                new SelectableItem<PlayerTocTab>(PlayerTocTab.Bookmarks, StringResources.BookmarksTab, true)
            };
            _tabs = new ObservableCollection<IAudioTab> { AudioChapterList, BookmarksList, AudioUpdateViewModel };
            SelectTab(_tocTabs[0]);

            GoBackCommand = new DelegateCommand(() => _close.OnNext(Unit.Default));
            SwitchTabCommand = new DelegateCommand<SelectableItem<PlayerTocTab>>(SwitchTab);
            ToggleDownloadAllCommand = new DelegateCommand(ToggleDownloadAll);

            _subscriptions.Add(EventsHub.EventsStream<AudioUpdateEvents.UpdateToLector>().Subscribe(_ => _close.OnNext(Unit.Default)));
            _subscriptions.Add(_audioDownloadService.DownloadEventStream.Subscribe(_ => UpdateIsDownloading()));
        }

        public IEnumerable<SelectableItem<PlayerTocTab>> TocTabs => _tocTabs;

        public SelectableItem<PlayerTocTab> SelectedTab
        {
            get => _selectedTab;
            private set => SetProperty(ref _selectedTab, value);
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public ICommand GoBackCommand { get; }
        public ICommand SwitchTabCommand { get; }
        public IAudioBookmarksViewModel BookmarksList { get; }
        public IAudioChapterListModel AudioChapterList { get; }
        public IAudioUpdateViewModel AudioUpdateViewModel { get; }
        public IObservable<Unit> CloseStream => _close.AsObservable();

        /// <summary>The index of the shown tab.</summary>
        public int Position
        {
            get => _position;
            private set => SetProperty(ref _position, value);
        }

        public ICommand ToggleDownloadAllCommand { get; }

        public bool IsDownloading
        {
            get => _isDownloading;
            private set => SetProperty(ref _isDownloading, value);
        }

        public IEnumerable<IAudioTab> Tabs => _tabs;

        public void OnShow(Guid audiobookId, string title, Option<Guid> lectorVoiceId)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            _audiobookId = audiobookId;
            AudioChapterList.LoadChapters(audiobookId);
            BookmarksList.LoadBookmarks(audiobookId);
            lectorVoiceId.Match(voiceId =>
            {
                AudioUpdateViewModel.Init(audiobookId, voiceId);
                if (!_tocTabs.Contains(_updateTab))
                {
                    _tocTabs.Add(_updateTab);
                }
                if (!_tabs.Contains(AudioUpdateViewModel))
                {
                    _tabs.Add(AudioUpdateViewModel);
                }
            }, RemoveUpdateTab);
            UpdateIsDownloading();
        }

        public void OnHide()
        {
            RemoveUpdateTab();
            SelectTab(_tocTabs[0]);
        }

        private void RemoveUpdateTab()
        {
            if (SelectedTab == _updateTab)
            {
                SelectTab(_tocTabs[0]);
            }
            _tocTabs.Remove(_updateTab);
            _tabs.Remove(AudioUpdateViewModel);
        }

        private void SwitchTab(SelectableItem<PlayerTocTab> tab)
        {
            var shown = _tocTabs.FirstOrDefault(t => t.Item == tab?.Item)
                        ?? throw new InvalidOperationException($"The table of contents has no {tab?.Item} tab");
            SelectTab(shown);
        }

        private void SelectTab(SelectableItem<PlayerTocTab> tab)
        {
            foreach (var item in _tocTabs)
            {
                item.IsSelected = item == tab;
            }
            SelectedTab = tab;
            Position = _tocTabs.IndexOf(tab);
        }

        private void ToggleDownloadAll()
        {
            if (IsDownloading)
            {
                _audioDownloadService.StopDownload(_audiobookId);
            }
            else
            {
                _audioDownloadService.DownloadAllChapters(_audiobookId, 0);
            }
            UpdateIsDownloading();
        }

        private void UpdateIsDownloading() =>
            IsDownloading = _audiobookId != Guid.Empty && _audioDownloadService.IsDownloadingPublication(_audiobookId);

        public void Dispose()
        {
            _subscriptions.Dispose();
            _close.OnCompleted();
            AudioChapterList.Dispose();
            BookmarksList.Dispose();
        }
    }
}
