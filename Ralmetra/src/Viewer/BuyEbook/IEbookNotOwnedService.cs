/*
 * Streams, for an audiobook id, either a Guid or a BuyEbookError.
 */
using System;
using Optional;

namespace Ralmetra.Viewer.BuyEbook
{
    public interface IEbookNotOwnedService
    {
        IObservable<Option<Guid, BuyEbookError>> TryToOpenEbookFromAudio(Guid audiobookId);
    }
}
