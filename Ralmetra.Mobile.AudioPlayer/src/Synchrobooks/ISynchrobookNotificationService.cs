/*
 * Single stream of SynchrobookNotification values for synchrobook merges.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.Synchrobooks
{
    public interface ISynchrobookNotificationService
    {
        IObservable<SynchrobookNotification> SynchrobookMergedStream { get; }
    }
}
