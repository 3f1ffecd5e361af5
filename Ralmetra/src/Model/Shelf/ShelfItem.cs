/*
 * Describes one book on the shelf: plain fields set by the caller, plus read-only values taken
 * from the VersionInfo whose id equals Id. Each derived property calls VersionInfo.getById on
 * every read. It falls back to false or null when Id has no value or no record exists.
 */
using System;
using Ralmetra.Reader.Db.Documents;
using System.IO;
using Java.Lang;
using Ralmetra.Reader.Db;

namespace Ralmetra.Model.Shelf
{
	public class ShelfItem : Java.Lang.Object
	{
		public ShelfItem()
		{
		}

		public ShelfItem(string iconUrl)
		{
			// Leading and trailing slashes are trimmed so that Path.Combine treats the icon path
			// as relative. For example, "/covers/a.jpg" becomes DocumentFolder/covers/a.jpg.
			string fullPath = Path.Combine(Config.Instance.DocumentFolder, iconUrl.Trim('/'));
			CoverUrl = "file://" + fullPath;
			// Existence is checked once, here. A cover file added later is not seen until a new
			// item is built.
			HasCover = File.Exists(fullPath);
		}

		public Nullable<long> Id { get; set; }

		public Nullable<long> DocId { get; set; }

		public string CoverUrl { get; set; }

		public bool HasCover { get; set; }

		public string Title { get; set; }

		public string Author { get; set; }

		public Nullable<bool> AdultsOnly { get; set; }

		public bool DownloadInProgress { get; set; }

		public int Progress { get; set; }

		public bool IsDownloaded
		{
			get
			{
				if (Id.HasValue)
				{
					VersionInfo vi = VersionInfo.getById(Id.Value);
					if (vi == null)
					{
						return false;
					}

					return vi.HasDownloadedContent();
				}

				return false;
			}
		}

		public bool IsSample
		{
			get
			{
				if (Id.HasValue)
				{
					VersionInfo vi = VersionInfo.getById(Id.Value);
					if (vi == null)
					{
						return false;
					}

					return vi.IsSample;
				}

				return false;
			}
		}

		public DateTime? DownloadDate
		{
			get
			{
				if (Id.HasValue)
				{
					VersionInfo vi = VersionInfo.getById(Id.Value);
					if (vi == null)
					{
						return null;
					}

					return vi.DownloadDate;
				}

				return null;
			}
		}

		public DateTime? LastAccess
		{
			get
			{
				if (Id.HasValue)
				{
					VersionInfo vi = VersionInfo.getById(Id.Value);
					if (vi == null)
					{
						return null;
					}

					return vi.LastAccess;
				}

				return null;
			}
		}
	}
}
