/*
 * Checks a publication with GetPublicationStatus, giving a CarPublicationStatus, and opens it
 * through an observable of Unit.
 */
using System;
using System.Reactive;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Car
{
    public interface IMediaPublicationOpenHandler
    {
        CarPublicationStatus GetPublicationStatus(IPublication publication);

        IObservable<Unit> OpenPublication(IPublication publication);
    }
}
