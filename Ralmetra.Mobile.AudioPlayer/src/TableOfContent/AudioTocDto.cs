/*
 * SQLite mapping for the "audiotoc" table, with one row per audio file of an audiobook. Each row
 * records the owning document and audiobook ids (both indexed), the file index, local path,
 * download state, duration in seconds, title and size.
 */
using System;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Common.Publication;
using SQLite;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    [Table("audiotoc")]
    public class AudioTocDto : IDisposable
    {

        /// <summary>
        /// Surrogate key, assigned by SQLite on insert because of AutoIncrement.
        /// </summary>
        [Column("_id"), AutoIncrement, PrimaryKey]
        public long Id { get; set; }

        [Column("documentId"), Indexed]
        public long DocumentId { get; set; }

        [Column("audioBookId"), Indexed]
        public long AudioBookId { get; set; }

        [Column("fileIndex")]
        public int FileIndex { get; set; }

        [Column("localFilePath")]
        public string LocalFilePath { get; set; }

        [Column("isDownloaded")]
        public bool IsDownloaded { get; set; }

        [Column("downloadProgress")]
        public int DownloadProgress { get; set; }

        [Column("totalSeconds")]
        public int TotalSeconds { get; set; }

        [Column("title")]
        public string Title { get; set; }

        [Column("size")]
        public long Size { get; set; }

        public void Dispose()
        {

        }
    }
}
