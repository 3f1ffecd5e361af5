/*
 * Persisted personalized list with a local Guid key, title, subtitle, expiration instant and its
 * publications, each of which refers back to this list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public interface IPersonalizedPublicationList : IPersistedItem, INotifyPropertyChanged
    {
        Guid LocalId { get; }
        string Title { get; }
        string Subtitle { get; }
        DateTimeOffset ExpirationUtc { get; }
        IEnumerable<IPersonalizedPublication> Publications { get; }
    }
}
