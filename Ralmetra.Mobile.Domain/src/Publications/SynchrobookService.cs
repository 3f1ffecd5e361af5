using System;
using System.Collections.Generic;
using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Publications
{
    /// <summary>
    /// Links a stored ebook and a stored audiobook into a synchrobook (each points at the other).
    /// </summary>
    public class SynchrobookService : ISynchrobookService
    {
        private readonly IRealmFactory _realmFactory;

        public SynchrobookService(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
        }

        /// <summary>
        /// A pair is linked only when both halves are stored and are not linked to each other yet.
        /// </summary>
        public bool ConnectSynchrobooks(ISet<PossibleSynchrobook> possibleSynchrobooks)
        {
            if (possibleSynchrobooks == null) throw new ArgumentNullException(nameof(possibleSynchrobooks));

            var anyLinked = false;
            _realmFactory.UseRepository<IPublicationRepository>(repository =>
            {
                foreach (var pair in possibleSynchrobooks)
                {
                    anyLinked |= Connect(repository, pair.RemoteEbookId, pair.RemoteAudiobookId);
                }
            });
            return anyLinked;
        }

        public void UpdateSynchrobookConnection(long ebookRemoteId, long audiobookRemoteId) =>
            _realmFactory.UseRepository<IPublicationRepository>(repository => Connect(repository, ebookRemoteId, audiobookRemoteId));

        private static bool Connect(IPublicationRepository repository, long ebookRemoteId, long audiobookRemoteId)
        {
            var ebook = repository.GetPublicationByRemoteId(ebookRemoteId).Filter(p => p.IsEbook).Map(p => (IEbook)p);
            var audiobook = repository.GetPublicationByRemoteId(audiobookRemoteId).Filter(p => p.IsAudio).Map(p => (IAudiobook)p);
            if (!ebook.HasValue || !audiobook.HasValue)
            {
                return false;
            }

            var pair = ebook.FlatMap(e => audiobook.Map(a => (Ebook: e, Audiobook: a)));
            return pair.Map(p =>
            {
                var linked = p.Ebook.LinkedAudiobook.Map(a => a.LocalId == p.Audiobook.LocalId).ValueOr(false)
                             && p.Audiobook.LinkedEbook.Map(e => e.LocalId == p.Ebook.LocalId).ValueOr(false);
                if (linked)
                {
                    return false;
                }

                p.Ebook.UpdateLinkedAudiobook(p.Audiobook);
                p.Audiobook.UpdateLinkedEbook(p.Ebook);
                return true;
            }).ValueOr(false);
        }
    }
}
