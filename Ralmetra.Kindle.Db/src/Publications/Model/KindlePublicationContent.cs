using System;
using System.IO;
using System.Linq;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.DataAccess;
using Realms;

namespace Ralmetra.Kindle.Db.Publications.Model;

/// <summary>
/// The file of a publication as the server describes it, and how much of it is downloaded.
/// </summary>
[Preserve(AllMembers = true)]
public class KindlePublicationContent : RealmObject, IKindlePublicationContent
{
    [PrimaryKey]
    public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

    public Guid LocalId => Guid.Parse(LocalIdValue);

    [Backlink(nameof(KindlePublication.ContentValue))]
    public IQueryable<KindlePublication> Publications { get; }

    public IKindlePublication Publication => Publications.First();

    public string RemoteFileName { get; set; }

    public int Size { get; set; }

    public int DownloadedSize { get; set; }

    public int DownloadProgress { get; set; }

    public int ContentTypeValue { get; set; }

    public KindleContentType ContentType => (KindleContentType) ContentTypeValue;

    public bool IsDownloaded { get; set; }

    public short Order { get; set; }

    /// <summary>
    /// A new record of the file as the server describes it, not yet downloaded.
    /// </summary>
    public static KindlePublicationContent Describing(FileMetadata metadata, short order) => new KindlePublicationContent
    {
        RemoteFileName = metadata.Name,
        Size = metadata.FileLength,
        ContentTypeValue = (int) ContentTypeOf(metadata.Name),
        Order = order
    };

    /// <summary>
    /// The content type follows the file's extension (.epub, .pdf, .mp3, .mobi/.azw).
    /// </summary>
    private static KindleContentType ContentTypeOf(string fileName)
    {
        switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
        {
            case ".epub": return KindleContentType.Epub;
            case ".pdf": return KindleContentType.Pdf;
            case ".mp3": return KindleContentType.Audio;
            case ".mobi":
            case ".azw":
            case ".azw3": return KindleContentType.Mobi;
            default: return KindleContentType.None;
        }
    }

    public void MarkAsDeleted() => this.WriteIfManaged(() =>
    {
        IsDownloaded = false;
        DownloadedSize = 0;
        DownloadProgress = 0;
    });

    public void UpdateDownloadedSize(int downloadedSize) => this.WriteIfManaged(() => DownloadedSize = downloadedSize);

    /// <summary>
    /// Progress in percent; at 100 the file counts as downloaded.
    /// </summary>
    public void UpdateDownloadStatus(int downloadProgress) => this.WriteIfManaged(() =>
    {
        DownloadProgress = downloadProgress;
        IsDownloaded = downloadProgress >= 100;
    });
}
