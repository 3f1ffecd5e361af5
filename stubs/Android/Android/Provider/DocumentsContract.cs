// Stand-in for Mono.Android's Android.Provider.DocumentsContract: tree and document URIs of the
// external storage documents provider ("content://com.android.externalstorage.documents/tree/<id>
// [/document/<id>]", ids "<volume uuid or primary>:<path in the volume>"), which here name files
// in the storage volumes' folders.
using System.IO;
using System.Linq;
using Android.OS.Storage;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
	public static partial class DocumentsContract
	{
		public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
		internal const string ExternalStorageAuthority = "com.android.externalstorage.documents";
		const string PrimaryVolumeId = "primary";

		public static string GetTreeDocumentId(Uri documentUri)
		{
			var segments = documentUri.PathSegments;
			return segments.Count >= 2 && segments[0] == "tree" ? segments[1] : throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
		}

		public static string GetDocumentId(Uri documentUri)
		{
			var segments = documentUri.PathSegments;
			if (segments.Count >= 2 && segments[0] == "document")
			{
				return segments[1];
			}

			if (segments.Count >= 4 && segments[0] == "tree" && segments[2] == "document")
			{
				return segments[3];
			}

			throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
		}

		public static bool IsTreeUri(Uri uri)
		{
			var segments = uri.PathSegments;
			return segments.Count >= 2 && segments[0] == "tree";
		}

		public static Uri BuildTreeDocumentUri(string authority, string documentId)
			=> new Uri.Builder().Scheme("content").Authority(authority).AppendPath("tree").AppendPath(documentId).Build();

		public static Uri BuildDocumentUriUsingTree(Uri treeUri, string documentId)
			=> new Uri.Builder().Scheme("content").Authority(treeUri.Authority)
				.AppendPath("tree").AppendPath(GetTreeDocumentId(treeUri))
				.AppendPath("document").AppendPath(documentId).Build();

		/// <summary>The document id of a file or folder of a storage volume.</summary>
		internal static string DocumentIdOf(StorageVolume volume, string relativePath)
			=> (volume.IsPrimary ? PrimaryVolumeId : volume.Uuid) + ":" + relativePath.Replace('\\', '/').Trim('/');

		/// <summary>The folder or file that a document (or tree) URI of the external storage provider names; null for other providers.</summary>
		internal static string PathOf(Uri uri)
		{
			if (uri.Scheme != "content" || uri.Authority != ExternalStorageAuthority)
			{
				return null;
			}

			var segments = uri.PathSegments;
			string documentId = segments.Count >= 4 && segments[2] == "document" ? segments[3]
				: segments.Count >= 2 ? segments[1] : null;
			var colon = documentId?.IndexOf(':') ?? -1;
			if (colon < 0)
			{
				return null;
			}

			var volumeId = documentId.Substring(0, colon);
			var volume = StorageManager.AllVolumes.FirstOrDefault(v => volumeId == PrimaryVolumeId ? v.IsPrimary : v.Uuid == volumeId);
			if (volume == null)
			{
				return null;
			}

			var relative = documentId.Substring(colon + 1);
			return relative.Length == 0 ? volume.Directory.Path : Path.Combine(volume.Directory.Path, relative);
		}
	}
}
