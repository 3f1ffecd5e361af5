/*
 * Declares the bookmarks tab of the audio Toc. Bookmarks are loaded by audiobook id and exposed as
 * a sequence, with commands to remove a text fragment and to select an item. The tab notifies
 * property changes and is disposable.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Player.Toc
{
    public interface IAudioBookmarksViewModel : IAudioTab, INotifyPropertyChanged, IDisposable
    {
        IEnumerable<IAudioBookmarkModel> Bookmarks
        {
            get;
        }

        void LoadBookmarks(Guid audiobookId);
        ICommand RemoveTextFragmentCommand
        {
            get;
        }

        ICommand ItemSelectedCommand
        {
            get;
        }
    }
}
