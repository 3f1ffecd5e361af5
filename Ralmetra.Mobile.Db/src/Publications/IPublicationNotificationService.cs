/*
 * Read side of publication change signals as Rx observables. Streams of Unit carry no payload and
 * only report that a change happened. Streams of Guid carry the id of the affected publication,
 * collection or audio chapter. The Guid-taking methods of IPublicationNotificationController have
 * the same payload shape as the matching streams here.
 */
using System;
using System.Reactive;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationNotificationService
    {
        IObservable<Unit> PublicationAddedStream { get; }
        IObservable<Unit> PublicationRemovedStream { get; }
        IObservable<Guid> PublicationForceRefreshStream { get; }
        IObservable<Guid> StopDownloadRequestStream { get; }
        IObservable<Unit> TrashesChangeStream { get; }
        IObservable<Unit> CollectionAddedStream { get; }
        IObservable<Unit> CollectionRemovedStream { get; }
        IObservable<Guid> CollectionPublicationsChangeStream { get; }
        IObservable<Unit> SynchrobookCreatedStream { get; }
        IObservable<Guid> AudioChapterRefreshStream { get; }
        IObservable<Unit> TextFragmentsChangedStream { get; }
    }
}
