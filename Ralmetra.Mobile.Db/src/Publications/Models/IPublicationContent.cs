/*
 * One content file of a publication: file name, size, optional hash, type, download flag and order
 * among the publication's contents, with a setter for each and MarkAsDeleted.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IPublicationContent
    {
        Guid LocalId { get; }
        IPublication Publication { get; }
        string FileName { get; }
        /// <summary>
        /// An int, so a single content file is limited to int.MaxValue bytes.
        /// </summary>
        int Size { get; }
        /// <summary>
        /// Option, so content without a hash yields none; this is the shape
        /// IPublication.GetContentByHash accepts.
        /// </summary>
        Option<byte[]> Hash { get; }
        ContentType ContentType { get; }
        bool IsDownloaded { get; }
        short Order { get; }

        void MarkAsDeleted();

        void UpdateDownloadedSize(int downloadedSize);

        void UpdateDownloadProgress(int downloadProgress);

        void UpdateContentType(ContentType contentType);

        void UpdateFileName(string fileName);

        void UpdateHash(byte[] hash);

        void UpdateIsDownloaded(bool isDownloaded);

        void UpdateSize(int size);
    }
}
