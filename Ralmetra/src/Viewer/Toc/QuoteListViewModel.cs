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
    /// The quotes tab of one book.
    /// </summary>
    public class QuoteListViewModel : TextFragmentListViewModel<QuoteItemModel>, IQuoteListViewModel
    {
        public QuoteListViewModel(Guid publicationId, IPublicationNotificationService notificationService, IRealmFactory realmFactory, ITextFragmentService textFragmentService)
            : base(publicationId, notificationService, realmFactory, textFragmentService)
        {
        }

        public void LoadQuotes() => Reload();

        protected override IEnumerable<QuoteItemModel> ReadItems() =>
            RealmFactory.UseRepository<IQuoteRepository, List<QuoteItemModel>>(r => r.GetAllQuotes().ToList()
                .Where(q => !q.IsRemoved && q.Ebook?.LocalId == PublicationId)
                .Select(q => new QuoteItemModel(q))
                .ToList());
    }
}
