using System;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.DataAccess;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.Publications.Model;

/// <summary>
/// A publication of the user's Kindle shelf: server data, its file (Content) and its state on the Kindle.
/// </summary>
[Preserve(AllMembers = true)]
public class KindlePublication : RealmObject, IKindlePublication
{
    [PrimaryKey]
    public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

    public Guid LocalId => Guid.Parse(LocalIdValue);

    [Indexed]
    public long RemoteId { get; set; }

    public long Version { get; set; }

    public string Title { get; set; }

    public string Author { get; set; }

    public string FileName { get; set; }

    public bool IsTrashed { get; set; }

    public string CoverUrlValue { get; set; }

    public Option<string> CoverUrl => CoverUrlValue.SomeNotNull();

    public bool WasAlreadyDownloadedInUnlimited { get; set; }

    public long WordsCount { get; set; }

    public DateTimeOffset FirstDownloadDate { get; set; }

    public int DeviceStatusValue { get; set; }

    public KindleDevicePublicationStatus DeviceStatus => (KindleDevicePublicationStatus) DeviceStatusValue;

    public bool IsUnlimited { get; set; }

    public bool? IsLibraryUnlimitedValue { get; set; }

    public Option<bool> IsLibraryUnlimited =>
        IsLibraryUnlimitedValue.HasValue ? Option.Some(IsLibraryUnlimitedValue.Value) : Option.None<bool>();

    public KindlePublicationContent ContentValue { get; set; }

    public Option<IKindlePublicationContent> Content => ((IKindlePublicationContent) ContentValue).SomeNotNull();

    public int? Mobi6TextLengthValue { get; set; }

    public int? Kf8TextLengthValue { get; set; }

    public Option<int> Mobi6TextLength =>
        Mobi6TextLengthValue.HasValue ? Option.Some(Mobi6TextLengthValue.Value) : Option.None<int>();

    public long? LastFurthestReadingPointValue { get; set; }

    public Option<long> LastFurthestReadingPoint =>
        LastFurthestReadingPointValue.HasValue ? Option.Some(LastFurthestReadingPointValue.Value) : Option.None<long>();

    public bool IsDownloaded { get; set; }

    public int DownloadProgress { get; set; }

    public bool HasTextLength => Mobi6TextLengthValue.HasValue;

    public bool HasContent => ContentValue != null;

    public void DeleteContent(IKindlePublicationContent content) => this.WriteIfManaged(() =>
    {
        if (!ReferenceEquals(content, ContentValue) && !Equals(content, ContentValue))
        {
            return;
        }

        var stored = ContentValue;
        ContentValue = null;
        if (stored.IsManaged)
        {
            Realm.Remove(stored);
        }
    });

    public void MarkAsAlreadyDownloadedInUnlimited() => this.WriteIfManaged(() => WasAlreadyDownloadedInUnlimited = true);

    public void MarkAsDownloaded() => this.WriteIfManaged(() =>
    {
        IsDownloaded = true;
        DownloadProgress = 100;
    });

    public void MarkAsNotDownloaded() => this.WriteIfManaged(() =>
    {
        IsDownloaded = false;
        DownloadProgress = 0;
    });

    /// <summary>
    /// Records the publication's file as the server describes it (for the Kindle of the given serial
    /// number, whose copy the server watermarks); a file already recorded stays.
    /// </summary>
    public void StoreContent(FileMetadata metadata, KindleDeviceSerialNumber kindleDeviceSerialNumber, short order)
    {
        if (metadata == null) throw new ArgumentNullException(nameof(metadata));
        if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));
        this.WriteIfManaged(() => ContentValue = KindlePublicationContent.Describing(metadata, order));
    }

    public void UpdateDeviceStatus(KindleDevicePublicationStatus deviceStatus) => this.WriteIfManaged(() => DeviceStatusValue = (int) deviceStatus);

    public void UpdateDownloadDate(DateTimeOffset downloadDate) => this.WriteIfManaged(() => FirstDownloadDate = downloadDate);

    public void UpdateDownloadProgress(int progress) => this.WriteIfManaged(() => DownloadProgress = progress);

    public void UpdateIsTrashed(bool isTrashed) => this.WriteIfManaged(() => IsTrashed = isTrashed);

    public void UpdateTextLength(int mobi6TextLength, Option<int> kf8TextLength) => this.WriteIfManaged(() =>
    {
        Mobi6TextLengthValue = mobi6TextLength;
        Kf8TextLengthValue = kf8TextLength.Match(x => (int?) x, () => null);
    });

    public void UpdateLastFurthestReadingPoint(long value) => this.WriteIfManaged(() => LastFurthestReadingPointValue = value);
}
