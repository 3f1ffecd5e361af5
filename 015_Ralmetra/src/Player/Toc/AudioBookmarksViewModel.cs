using System.Collections.ObjectModel;
using System.Windows.Input;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Prism.Commands;
using Prism.Mvvm;
using Optional;
using AudioPosition = Ralmetra.Core.Audio.AudioPosition;

namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// The bookmarks tab of the player: the audiobook's bookmarks that are not removed, newest
    /// last; a picked one plays from its place, a removed one leaves the list. Null until
    /// LoadBookmarks.
    /// </summary>
    public class AudioBookmarksViewModel : BindableBase, IAudioBookmarksViewModel
    {
        private readonly IContainer _container;
        private ObservableCollection<IAudioBookmarkModel> _bookmarks;
        private Guid _audiobookId;

        public AudioBookmarksViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            RemoveTextFragmentCommand = new DelegateCommand<IAudioBookmarkModel>(RemoveBookmark);
            ItemSelectedCommand = new DelegateCommand<IAudioBookmarkModel>(PlayFromBookmark);
        }

        public IEnumerable<IAudioBookmarkModel> Bookmarks => _bookmarks;

        public ICommand RemoveTextFragmentCommand { get; }

        public ICommand ItemSelectedCommand { get; }

        public void LoadBookmarks(Guid audiobookId)
        {
            _audiobookId = audiobookId;
            var bookmarks = _container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance).GetPublicationById(audiobookId)
                .Map(audiobook => audiobook.Bookmarks
                    .Where(bookmark => !bookmark.IsRemoved)
                    .OrderBy(bookmark => bookmark.CreatedDate)
                    .Select(bookmark => (IAudioBookmarkModel)new AudioBookmarkModel(bookmark))
                    .ToList())
                .ValueOr(new List<IAudioBookmarkModel>());
            _bookmarks = new ObservableCollection<IAudioBookmarkModel>(bookmarks);
            RaisePropertyChanged(nameof(Bookmarks));
        }

        private void RemoveBookmark(IAudioBookmarkModel bookmark)
        {
            if (bookmark is null || _audiobookId == Guid.Empty)
            {
                return;
            }
            _container.Resolve<IRealmFactory>().GetRealmRepository<IBookmarkRepository>(RealmHolder.Instance).MarkAsRemoved(bookmark.LocalId);
            _bookmarks?.Remove(bookmark);
        }

        private void PlayFromBookmark(IAudioBookmarkModel bookmark)
        {
            if (bookmark is null)
            {
                return;
            }
            var position = EpubPosition.decodePosition(bookmark.Position);
            _container.Resolve<IRalmetraPlaybackService>()
                .PlayFromAudioPosition(new AudioPosition(position.chapterIndex, position.position));
        }

        public void Dispose()
        {
            _bookmarks?.Clear();
        }
    }
}
