using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.TextFragment;
using Prism.Commands;
using Prism.Mvvm;
using Optional;
using AudioPosition = Ralmetra.Core.Audio.AudioPosition;

namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// The bookmarks tab of the player: the audiobook's bookmarks that are not removed, newest
    /// last, read again whenever text fragments change; a picked one plays from its place, a
    /// removed one leaves the list. Null until LoadBookmarks.
    /// </summary>
    public class AudioBookmarksViewModel : BindableBase, IAudioBookmarksViewModel
    {
        private readonly IContainer _container;
        private readonly SerialDisposable _changes = new SerialDisposable();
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
            _changes.Disposable = _container.Resolve<IPublicationNotificationService>().TextFragmentsChangedStream
                .ObserveOnUI()
                .Subscribe(_ => ReadBookmarks());
            ReadBookmarks();
        }

        private void ReadBookmarks()
        {
            var bookmarks = _container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance).GetPublicationById(_audiobookId)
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
            _container.Resolve<ITextFragmentService>().MarkTextFragmentAsRemoved(_audiobookId, bookmark.LocalId);
            ReadBookmarks();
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
            _changes.Dispose();
        }
    }
}
