using System;
using System.Reactive;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// Consumer side of the settings events: an external account was added to or removed from the
    /// database.
    /// </summary>
    public interface ISettingsNotificationService
    {
        IObservable<Unit> ExternalAccountAddedStream { get; }

        IObservable<Unit> ExternalAccountRemovedStream { get; }
    }
}
