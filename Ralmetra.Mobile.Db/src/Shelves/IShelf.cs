using Optional.Linq;
using Optional;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Realms;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// A user's bookshelf (collection) of publications.
    /// </summary>
    public interface IShelf : IPersistedItem, INotifyPropertyChanged
    {
        string LocalIdValue { get; }

        Guid LocalId { get; }

        string Name { get; }

        long EditTime { get; }

        long? LastSyncTimeValue { get; }

        Optional.Option<long> LastSyncTime { get; }

        bool IsRemoved { get; }

        string LastSyncNameValue { get; }

        Optional.Option<string> LastSyncName { get; }

        IEnumerable<IPublication> Publications { get; }

        string UniqueId { get; }

        bool IsRenamed { get; }

        int PublicationsCount { get; }
    }
}
