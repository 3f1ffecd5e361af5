// Stand-in for Mono.Android's Android.Content.ContentResolver: opens file:// URIs and the external
// storage documents provider's content:// URIs as files on this machine (the storage volumes'
// folders, see Android.OS.Storage.StorageManager); hands other content:// URIs to the app's own
// providers the host registered by authority (no provider: null cursor, FileNotFoundException);
// keeps the persisted URI grants.
using System.Collections.Generic;
using System.IO;
using Android.Database;

namespace Android.Content
{
	public partial class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		static readonly Dictionary<string, ContentProvider> Providers = new Dictionary<string, ContentProvider>();

		readonly List<Android.Net.Uri> _persistedUris = new List<Android.Net.Uri>();

		/// <summary>The host registers one of the app's providers (after its OnCreate) under an authority.</summary>
		internal static void AddProvider(string authority, ContentProvider provider)
		{
			lock (Providers)
			{
				Providers[authority] = provider;
			}
		}

		static ContentProvider ProviderOf(Android.Net.Uri uri)
		{
			lock (Providers)
			{
				return uri?.Authority != null && Providers.TryGetValue(uri.Authority, out var provider) ? provider : null;
			}
		}

		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
			=> ProviderOf(uri)?.Query(uri, projection, selection, selectionArgs, sortOrder);

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => ProviderOf(url)?.Insert(url, values);

		public int Delete(Android.Net.Uri url, string where, string[] selectionArgs) => ProviderOf(url)?.Delete(url, where, selectionArgs) ?? 0;

		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs) => ProviderOf(uri)?.Update(uri, values, where, selectionArgs) ?? 0;

		public string GetType(Android.Net.Uri url) => ProviderOf(url)?.GetType(url);

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var provider = ProviderOf(uri);
			if (provider != null)
			{
				return provider.OpenFile(uri, "r").OpenStream();
			}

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
