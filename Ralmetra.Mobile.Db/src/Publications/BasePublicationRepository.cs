/*
 * Looks up publications stored in Realm by remote id, by remote id plus version, or by local id,
 * and narrows the results to ebook or audiobook views. It also links an ebook and an audiobook
 * into a pair. Every lookup returns an Option, so a missing record, or one of the wrong kind,
 * yields None rather than null.
 */
using System;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Collections;
using Realms;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.Db.Publications
{
    internal abstract class BasePublicationRepository : WriteRepository<IPublication, Publication>,
        IBasePublicationRepository {
        protected BasePublicationRepository(Realm realm) : base(realm) {
        }

        /// <summary>
        /// Sets the link on both sides so each publication points at the other, and stores the
        /// presentation mode as its int value on the ebook only. Both arguments must be Publication
        /// instances, because any other implementation of the interfaces fails the cast.
        /// </summary>
        public void CreateSynchrobook(IEbook ebook, IAudiobook audiobook, PresentationMode presentationMode) {
            if (ebook == null) {
                throw new ArgumentNullException(nameof(ebook));
            }
            if (audiobook == null) {
                throw new ArgumentNullException(nameof(audiobook));
            }

            var audio = (Publication) audiobook;
            var book = (Publication) ebook;
            audio.LinkedEbookValue = book;
            book.LinkedAudiobookValue = audio;
            book.PresentationModeValue = (int) presentationMode;
        }

        public Option<IPublication> GetPublicationByRemoteId(long remoteId) {
            var publication = FindPublicationByRemoteId(remoteId);
            return publication.Map(p => (IPublication)p);
        }

        /// <summary>
        /// Both remote id and version must match, so a stored record with the same remote id but
        /// another version gives None.
        /// </summary>
        public Option<IPublication> GetPublicationByRemoteId(long remoteId, long version)
        {
            var publication = FindPublicationByRemoteId(remoteId, version);
            return publication.Map(p => (IPublication)p);
        }

        /// <summary>
        /// A record that exists but is not an ebook also gives None, the same result as no match at
        /// all.
        /// </summary>
        public Option<IEbook> GetEbookByRemoteId(long remoteId) {
            var publication = FindPublicationByRemoteId(remoteId);
            return publication.Filter(p => p.IsEbook).Map(p => (IEbook) p);
        }

        public Option<IAudiobook> GetAudiobookByRemoteId(long remoteId) {
            var publication = FindPublicationByRemoteId(remoteId);
            return publication.Filter(p => p.IsAudio).Map(p => (IAudiobook) p);
        }

        public Option<IEbook> GetEbookById(Guid localId) {
            var publication = FindById(localId);
            return publication.Filter(p => p.IsEbook).Map(p => (IEbook) p);
        }

        public Option<IAudiobook> GetAudiobookById(Guid localId) {
            var publication = FindById(localId);
            return publication.Filter(p => p.IsAudio).Map(p => (IAudiobook) p);
        }

        public Option<IPublication> GetPublicationById(Guid localId) {
            var publication = FindById(localId);
            return publication.Map(p => (IPublication) p);
        }

        /// <summary>
        /// If several records share the remote id, the first one the query yields is returned; no
        /// match gives None.
        /// </summary>
        protected Option<Publication> FindPublicationByRemoteId(long remoteId) =>
            Realm.All<Publication>()
                    .Where(x => x.RemoteId == remoteId)
                    .FirstOrNone();

        protected Option<Publication> FindPublicationByRemoteId(long remoteId, long version) =>
            Realm.All<Publication>()
                    .Where(x => x.RemoteId == remoteId && x.Version == version)
                    .FirstOrNone();
    }
}
