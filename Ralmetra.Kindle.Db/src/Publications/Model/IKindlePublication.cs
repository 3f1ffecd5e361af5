/*
 * Describes one stored publication: its server identity and version, display data, download and
 * trash state, device status and reading progress. The interface exposes this state read-only, and
 * changes go through the Mark and Update methods. Property changes can be observed through
 * INotifyPropertyChanged. Members typed as Option stand for values that may be absent.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Models;
using Optional;

namespace Ralmetra.Kindle.Db.Publications.Model;

public interface IKindlePublication : IKindlePersistedItem, INotifyPropertyChanged
{
    /// <summary>
    /// LocalId is the Guid that the repositories' GetById looks up, while RemoteId is a separate
    /// long id.
    /// </summary>
    Guid LocalId { get; }
    long RemoteId { get; }
    long Version { get; }
    string Title { get; }
    string Author { get; }
    string FileName { get; }
    bool IsTrashed { get; }
    Option<string> CoverUrl { get; }
    bool WasAlreadyDownloadedInUnlimited { get; }
    long WordsCount { get; }
    DateTimeOffset FirstDownloadDate { get; }
    KindleDevicePublicationStatus DeviceStatus { get; }
    bool IsUnlimited { get; }
    Option<bool> IsLibraryUnlimited { get; }
    Option<IKindlePublicationContent> Content { get; }
    Option<int> Mobi6TextLength { get; }
    Option<long> LastFurthestReadingPoint { get; }
    bool IsDownloaded { get; }
    bool HasTextLength { get; }
    bool HasContent { get; }
    void DeleteContent(IKindlePublicationContent content);
    void MarkAsAlreadyDownloadedInUnlimited();
    void MarkAsDownloaded();
    void MarkAsNotDownloaded();
    void StoreContent(FileMetadata metadata, KindleDeviceSerialNumber kindleDeviceSerialNumber, short order);
    void UpdateDeviceStatus(KindleDevicePublicationStatus deviceStatus);
    void UpdateDownloadDate(DateTimeOffset downloadDate);
    void UpdateDownloadProgress(int progress);
    void UpdateIsTrashed(bool isTrashed);
    /// <summary>
    /// mobi6TextLength is always supplied, while the second length is optional.
    /// </summary>
    void UpdateTextLength(int mobi6TextLength, Option<int> kf8TextLength);
    void UpdateLastFurthestReadingPoint(long value);
}
