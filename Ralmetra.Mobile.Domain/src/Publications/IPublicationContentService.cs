/*
 * Deletes a publication's content, a single content item, a whole publication or an audio
 * chapter's content, and stores content info for an ebook. Each deletion result holds either
 * success or the exception raised.
 */
using System;
using System.Reactive;
using System.Collections.Generic;
using Optional;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface IPublicationContentService
    {
        IEnumerable<Option<Guid, Exception>> DeletePublicationContent(IPublication publication);
        void StoreContentInfo(IEbook ebook, DocMetadata meta);
        Option<Unit, Exception> DeleteContent(IPublicationContent content);
        Option<Unit, Exception> Delete(IPublication publication);
        Option<Unit, Exception> DeleteAudioContent(IAudioChapter audioChapter);
    }
}
