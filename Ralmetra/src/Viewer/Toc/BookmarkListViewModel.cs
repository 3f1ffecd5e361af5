using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.TextFragment;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// The bookmarks tab of one book.
    /// </summary>
    public class BookmarkListViewModel : TextFragmentListViewModel<BookmarkItemModel>, IBookmarkListViewModel
    {
        public BookmarkListViewModel(Guid publicationId, IPublicationNotificationService notificationService, IRealmFactory realmFactory, ITextFragmentService textFragmentService)
            : base(publicationId, notificationService, realmFactory, textFragmentService)
        {
        }

        public void LoadBookmarks() => Reload();

        protected override IEnumerable<BookmarkItemModel> ReadItems() =>
            RealmFactory.UseRepository<IBookmarkRepository, List<BookmarkItemModel>>(r => r.GetAllBookmarks().ToList()
                .Where(b => !b.IsRemoved && b.Publication?.LocalId == PublicationId)
                .Select(b => new BookmarkItemModel(b))
                .ToList());
    }
}
