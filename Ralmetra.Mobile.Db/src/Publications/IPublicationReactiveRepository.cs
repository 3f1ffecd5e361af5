/*
 * Registers a callback for changes to last-read audio publications; the IDisposable it returns is
 * the handle for that registration.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationReactiveRepository
    {
        IDisposable ObserveLastReadAudioPublications(Action onChange);
    }
}
