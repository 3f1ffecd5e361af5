/*
 * Describes one content file of a publication: its remote file name, size, content type, order and
 * download state. It has methods that record download progress, downloaded size and deletion.
 */
using System;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Db.Publications.Model;

public interface IKindlePublicationContent
{
    Guid LocalId { get; }
    IKindlePublication Publication { get; }
    string RemoteFileName { get; }
    int Size { get; }
    KindleContentType ContentType { get; }
    bool IsDownloaded { get; }
    short Order { get; }
    void MarkAsDeleted();
    void UpdateDownloadedSize(int downloadedSize);
    void UpdateDownloadStatus(int downloadProgress);
}
