/*
 * MediaPublicationOpenHandler subclass whose OpenPublication returns an empty observable, so a
 * subscriber gets no item and an immediate completion.
 */
using System;
using Ralmetra.Car;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Db.Publications.Models;
using System.Reactive;

namespace Ralmetra.Tests.Car
{
    public class TestMediaPublicationOpenHandler : MediaPublicationOpenHandler
    {
        public TestMediaPublicationOpenHandler(IContainer container) : base(container)
        {

        }

        public override IObservable<Unit> OpenPublication(IPublication publication)
        {
            return System.Reactive.Linq.Observable.Empty<Unit>();
        }
    }
}
