/*
 * Lookup contract for publications by local Guid or remote long id, with ebook- and
 * audiobook-typed variants, plus creation of a synchrobook that pairs an ebook with an audiobook
 * under a presentation mode. Every lookup returns an Option, so a missing record comes back as
 * none rather than null.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IBasePublicationRepository
    {
        Option<IPublication> GetPublicationById(Guid localId);
        Option<IEbook> GetEbookById(Guid localId);
        Option<IAudiobook> GetAudiobookById(Guid localId);
        Option<IPublication> GetPublicationByRemoteId(long remoteId);
        /// <summary>
        /// This overload takes a version as well as the remote id.
        /// </summary>
        Option<IPublication> GetPublicationByRemoteId(long remoteId, long version);
        Option<IEbook> GetEbookByRemoteId(long remoteId);
        Option<IAudiobook> GetAudiobookByRemoteId(long remoteId);
        void CreateSynchrobook(IEbook ebook, IAudiobook audiobook, PresentationMode presentationMode);
    }
}
