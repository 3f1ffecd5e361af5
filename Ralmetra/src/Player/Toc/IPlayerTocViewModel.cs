/*
 * Declares the Toc panel, which hosts the bookmarks, chapter and update tabs and switches between
 * them through selectable tab items. OnShow takes the audiobook id, a title and an optional lector
 * voice id, and OnHide is its counterpart. CloseStream emits Unit events for closing. The panel
 * also exposes a download-all toggle command and an IsDownloading flag.
 */
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Controls;
using Optional;

namespace Ralmetra.Player.Toc
{
    public interface IPlayerTocViewModel : IDisposable
    {
        IEnumerable<SelectableItem<PlayerTocTab>> TocTabs { get; }

        SelectableItem<PlayerTocTab> SelectedTab { get; }

        string Title { get; }
        ICommand GoBackCommand { get; }
        ICommand SwitchTabCommand { get; }
        IAudioBookmarksViewModel BookmarksList { get; }
        IAudioChapterListModel AudioChapterList { get; }
        IAudioUpdateViewModel AudioUpdateViewModel { get; }
        IObservable<Unit> CloseStream { get; }

        int Position { get; }
        ICommand ToggleDownloadAllCommand { get; }
        bool IsDownloading { get; }
        void OnShow(Guid audiobookId, string title, Option<Guid> lectorVoiceId);
        void OnHide();
        IEnumerable<IAudioTab> Tabs { get; }
    }
}
