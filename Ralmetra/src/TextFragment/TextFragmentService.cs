using System;
using System.Linq;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.TextFragment
{
    /// <summary>
    /// Adds, toggles and removes the reader's bookmarks and quotes in the database and asks for the
    /// publication's text fragments to be synced after each change.
    /// </summary>
    public class TextFragmentService : ITextFragmentService
    {
        private static readonly Lazy<ITextFragmentService> LazyInstance =
            new Lazy<ITextFragmentService>(() => Create(IoCContainer.Instance));

        private readonly IRealmFactory _realmFactory;
        private readonly IContainer _container;

        private TextFragmentService(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public static ITextFragmentService Instance => LazyInstance.Value;

        public static ITextFragmentService Create(IContainer container) => new TextFragmentService(container);

        /// <summary>
        /// A bookmark already in the page's range is removed (false); otherwise one is added at
        /// the description's position under its unique name (true).
        /// </summary>
        public bool ToggleBookmark(BookmarkDescription bookmarkDescription)
        {
            if (bookmarkDescription == null) throw new ArgumentNullException(nameof(bookmarkDescription));

            var name = bookmarkDescription.UniqueName();
            var added = _realmFactory.WithRealm(realm =>
                _realmFactory.UseRepository<IPublicationRepository, Option<IPublication>>(realm, r => r.GetPublicationById(bookmarkDescription.PublicationLocalId))
                    .Map(publication =>
                    {
                        var inRange = bookmarkDescription is EbookBookmarkDescription ebookDescription
                            ? publication.Bookmarks.Where(b => !b.IsRemoved && ebookDescription.IsInRange(EpubPosition.decodePosition(b.TextStart))).ToList()
                            : publication.Bookmarks.Where(b => !b.IsRemoved && b.TextStart == bookmarkDescription.TextStart).ToList();
                        if (inRange.Any())
                        {
                            _realmFactory.UseRepository<ITextFragmentWriteRepository>(realm, r => r.MarkBookmarksAsRemoved(inRange));
                            return false;
                        }

                        _realmFactory.UseRepository<ITextFragmentWriteRepository>(realm, r => r.AddBookmark(publication, bookmarkDescription.TextStart, name));
                        return true;
                    })
                    .ValueOr(false));
            RequestSync(bookmarkDescription.PublicationLocalId);
            return added;
        }

        public bool IsAnyBookmarkInRange(EbookBookmarkDescription ebookBookmarkDescription)
        {
            if (ebookBookmarkDescription == null) throw new ArgumentNullException(nameof(ebookBookmarkDescription));

            return _realmFactory.UseRepository<IPublicationRepository, bool>(r => r.GetPublicationById(ebookBookmarkDescription.PublicationLocalId)
                .Map(publication => IsAnyBookmarkInRange(publication, ebookBookmarkDescription))
                .ValueOr(false));
        }

        /// <summary>
        /// True when a bookmark of the publication that is not removed lies between the
        /// description's start and end positions, both included.
        /// </summary>
        public static bool IsAnyBookmarkInRange(IPublication publication, EbookBookmarkDescription ebookBookmarkDescription)
        {
            if (publication == null) throw new ArgumentNullException(nameof(publication));
            if (ebookBookmarkDescription == null) throw new ArgumentNullException(nameof(ebookBookmarkDescription));

            return publication.Bookmarks.Any(b => !b.IsRemoved && ebookBookmarkDescription.IsInRange(EpubPosition.decodePosition(b.TextStart)));
        }

        /// <summary>
        /// None for a negative offset or a publication that is not stored.
        /// </summary>
        public Option<Guid> AddQuote(IQuoteDescription description)
        {
            if (description == null) throw new ArgumentNullException(nameof(description));
            if (description.Offset < 0) return Option.None<Guid>();

            var color = ColorOf(description);
            var localId = _realmFactory.WithRealm(realm =>
                _realmFactory.UseRepository<IPublicationRepository, Option<IPublication>>(realm, r => r.GetPublicationById(description.PublicationLocalId))
                    .FlatMap(publication => _realmFactory.UseRepository<ITextFragmentWriteRepository, Option<Guid>>(realm,
                        r => r.AddQuote(publication, EpubPosition.encodeLastPos(description.ChapterIndex, description.Offset), description.SelectedText, color))));
            localId.MatchSome(_ => RequestSync(description.PublicationLocalId));
            return localId;
        }

        /// <summary>
        /// False for a negative offset, a quote without a local id or a publication that is not
        /// stored.
        /// </summary>
        public bool ReplaceQuote(IQuoteDescription description)
        {
            if (description == null) throw new ArgumentNullException(nameof(description));
            if (description.Offset < 0) return false;

            var color = ColorOf(description);
            var replaced = description.LocalId.Match(localId => _realmFactory.WithRealm(realm =>
                _realmFactory.UseRepository<IPublicationRepository, Option<IPublication>>(realm, r => r.GetPublicationById(description.PublicationLocalId))
                    .Map(publication =>
                    {
                        _realmFactory.UseRepository<ITextFragmentWriteRepository>(realm, r => r.ReplaceQuote(publication, localId,
                            EpubPosition.encodeLastPos(description.ChapterIndex, description.Offset), description.SelectedText, color));
                        return true;
                    })
                    .ValueOr(false)), () => false);
            if (replaced) RequestSync(description.PublicationLocalId);
            return replaced;
        }

        public void MarkTextFragmentAsRemoved(Guid publicationId, Guid textFragmentLocalId)
        {
            _realmFactory.UseRepository<ITextFragmentWriteRepository>(r => r.MarkAsRemoved(textFragmentLocalId));
            RequestSync(publicationId);
        }

        private string ColorOf(IQuoteDescription description) =>
            description.Color?.ToArgbHex() ?? _container.Resolve<ISettingsReader>().GetSettings((Mobile.Db.Settings.Models.IReaderSettings s) => s.NewQuoteColor);

        private void RequestSync(Guid publicationId) =>
            _container.Resolve<ISyncRequestController>().RequestSyncPublicationTextFragments(publicationId);
    }
}
