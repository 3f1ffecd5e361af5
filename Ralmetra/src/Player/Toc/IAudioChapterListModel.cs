/*
 * Declares the chapter tab, which loads chapters by audiobook id and exposes them as a sequence,
 * with change notification and disposal.
 */
using System.ComponentModel;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Player.Toc
{
    public interface IAudioChapterListModel : IAudioTab, INotifyPropertyChanged, IDisposable
    {
        IEnumerable<IAudioChapterModel> Chapters
        {
            get;
        }

        void LoadChapters(Guid audiobookId);
    }
}
