/*
 * Describes the stored Unlimited subscription status: state, error code, limits and counters, with
 * optional values as Option. It holds both a seconds-till-expiration count and local expiration
 * and timestamp times. Two checks decide whether reading and downloading under Unlimited are
 * allowed.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Db.Models;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Db.Unlimited.Models;

public interface IKindleUnlimitedInfo : IKindlePersistedItem, INotifyPropertyChanged
{
    long SecondsTillExpiration { get; }
    UnlimitedState State { get; }
    UnlimitedError ErrorCode { get; }
    Option<string> PacketName { get; }
    int MaxKindleCount { get; }
    int RecyclesLeft { get; }
    Option<long> SequenceNumber { get; }
    Option<int> DownloadsLeft { get; }
    bool IsLibrary { get; }
    DateTimeOffset LocalExpirationTime { get; }
    DateTimeOffset LocalTimestampUtc { get; }
    Option<string> TransferMethod { get; }

    bool CanReadUnlimited();

    bool CanDownloadUnlimited();
}
