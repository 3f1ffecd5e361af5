/*
 * Maps a position from an audiobook to an ebook and reports, through an observable, either success
 * as Unit or failure as an Exception.
 */
using System.Reactive;
using Optional;

namespace Ralmetra.Publication;

public interface IPublicationPositionService
{
    IObservable<Option<Unit, Exception>> MapPositionFromAudiobook(Guid audiobookId, Guid ebookId);
}
