using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Player
{
    /// <summary>
    /// Decides what switching from the player to the reader does: a missing publication closes
    /// the player; a subscription book outside a library-only subscription's offer cannot be read;
    /// an ebook opens; an audiobook's linked ebook is restored from the trash (after the user
    /// confirms), bought when the subscription does not cover it, opened when downloaded, else
    /// downloaded in the reader. An audiobook with no ebook leads to buying it.
    /// </summary>
    public class SwitchToReaderService : ISwitchToReaderService
    {
        private readonly IRealmFactory _realmFactory;

        public SwitchToReaderService(IRealmFactory realmFactory)
        {
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
        }

        public Option<SwitchToReaderResult, string> DetermineSwitchAction(Guid publicationId) =>
            _realmFactory.WithRealm(realm => DetermineSwitchAction(realm, publicationId));

        private Option<SwitchToReaderResult, string> DetermineSwitchAction(Realm realm, Guid publicationId)
        {
            var publicationOrNone = _realmFactory.GetRealmRepository<IPublicationRepository>(realm).GetPublicationById(publicationId);
            if (!publicationOrNone.HasValue)
            {
                return Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.Close(publicationId));
            }
            var publication = publicationOrNone.ValueOrFailure();
            var unlimited = _realmFactory.GetRealmRepository<IUnlimitedInfoRepository>(realm).GetCurrent();
            if (publication.IsUnlimited && unlimited.IsLibrary && !publication.IsLibraryUnlimitedOrDefault())
            {
                return Option.None<SwitchToReaderResult, string>(StringResources.BookPacketNotAllowsLibraryEbook);
            }
            if (publication.IsEbook)
            {
                return Option.Some<SwitchToReaderResult, string>(SwitchToReaderResult.OpenReader(publicationId));
            }
            var result = (publication as IAudiobook).SomeNotNull()
                .FlatMap(audiobook => audiobook.LinkedEbook)
                .Match(ebook =>
                    {
                        if (ebook.IsTrashed)
                        {
                            return SwitchToReaderResult.RestoreFromTrash(publicationId, ebook.LocalId, true);
                        }
                        if (ebook.IsUnlimited && !unlimited.CanReadUnlimited() && !publication.HasEbookBoughtInUnlimited)
                        {
                            return SwitchToReaderResult.BuyEbook(publicationId);
                        }
                        return ebook.HasEbookContentDownloaded
                            ? SwitchToReaderResult.OpenReader(ebook.LocalId)
                            : SwitchToReaderResult.DownloadInReader(publicationId);
                    },
                    () => SwitchToReaderResult.BuyEbook(publicationId));
            return Option.Some<SwitchToReaderResult, string>(result);
        }
    }
}
