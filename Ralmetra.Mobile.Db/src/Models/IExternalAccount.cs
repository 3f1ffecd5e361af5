/*
 * Read-only contract for a persisted external account, giving its Guid id, user name, Domain and
 * auth token, with property-change notification.
 */
using System;
using System.ComponentModel;
using Ralmetra.Core.Comm;

namespace Ralmetra.Mobile.Db.Models
{
    public interface IExternalAccount : IPersistedItem, INotifyPropertyChanged
    {
        Guid Id { get; }
        string UserName { get; }
        Domain Domain { get; }
        string AuthToken { get; }        
    }
}
