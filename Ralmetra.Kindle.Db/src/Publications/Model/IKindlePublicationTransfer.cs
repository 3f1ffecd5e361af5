/*
 * Tracks when a publication, known by local and remote ids, was last transferred, and lets that
 * date be replaced.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;
using Ralmetra.Kindle.Db.Models;

namespace Ralmetra.Kindle.Db.Publications.Model;

public interface IKindlePublicationTransfer : IKindlePersistedItem, INotifyPropertyChanged
{
    Guid LocalId { get; }
    long RemoteId { get; }
    DateTimeOffset LastTransferDate { get; }
    void UpdateLastTransferDate(DateTimeOffset newDate);
}
