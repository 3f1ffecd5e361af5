using System;
using System.Reactive;

namespace Ralmetra.Kindle.Db.Publications;

/// <summary>
/// Tells that publications were added to or removed from the Kindle database.
/// </summary>
public interface IKindlePublicationNotificationService
{
    IObservable<Unit> PublicationAddedStream { get; }
    IObservable<Unit> PublicationRemovedStream { get; }
}
