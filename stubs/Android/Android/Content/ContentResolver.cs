// Stand-in for Mono.Android's Android.Content.ContentResolver: opens file:// URIs and the external
// storage documents provider's content:// URIs as files on this machine (the storage volumes'
// folders, see Android.OS.Storage.StorageManager); keeps the persisted URI grants.
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
	public partial class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		readonly List<Android.Net.Uri> _persistedUris = new List<Android.Net.Uri>();

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var path = PathOf(uri);
			return path == null ? throw new Java.IO.FileNotFoundException("No content provider: " + uri) : File.OpenRead(path);
		}

		public Stream OpenOutputStream(Android.Net.Uri uri) => OpenOutputStream(uri, "w");

		public Stream OpenOutputStream(Android.Net.Uri uri, string mode)
		{
			var path = PathOf(uri);
			if (path == null)
			{
				throw new Java.IO.FileNotFoundException("No content provider: " + uri);
			}

			// "w" truncates, as Android's providers do for that mode; "wa" appends.
			return mode == "wa" ? new FileStream(path, FileMode.Append, FileAccess.Write) : new FileStream(path, FileMode.Create, FileAccess.Write);
		}

		public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
		{
			lock (_persistedUris)
			{
				if (!_persistedUris.Contains(uri))
				{
					_persistedUris.Add(uri);
				}
			}
		}

		public void ReleasePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
		{
			lock (_persistedUris)
			{
				_persistedUris.Remove(uri);
			}
		}

		internal static string PathOf(Android.Net.Uri uri)
		{
			if (uri == null)
			{
				return null;
			}

			if (uri.Scheme == "file")
			{
				return uri.Path;
			}

			return Android.Provider.DocumentsContract.PathOf(uri);
		}
	}
}
