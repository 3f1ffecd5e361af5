/*
 * Declares an event handler that exposes preparing-content errors as a stream, with ErrorHandled
 * to report one as dealt with.
 */
using System;
using Ralmetra.Handlers;
using static Ralmetra.Mobile.Common.Events.SynchronizeEvents;
namespace Ralmetra.Sync
{
    public interface IPreparingContentErrorService : IHandleEvent
    {
        IObservable<PreparingContentError> ErrorStream { get; }
        void ErrorHandled(PreparingContentError error);
    }
}
