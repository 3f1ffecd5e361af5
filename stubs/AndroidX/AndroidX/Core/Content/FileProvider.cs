// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.FileProvider: a content uri of the app's
// provider for a file of this machine (the file's absolute path under the provider's "root" path).
using Android.Content;
using Android.Database;

namespace AndroidX.Core.Content
{
	public partial class FileProvider : ContentProvider
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
			=> new Android.Net.Uri.Builder().Scheme("content").Authority(authority).Path("/root" + file.AbsolutePath).Build();

		public override bool OnCreate() => true;

		// As AndroidX's: the provider answers a file's name and size, opens and deletes it, and takes no inserts or updates.
		static Java.IO.File FileOf(Android.Net.Uri uri) => new Java.IO.File(uri.Path.Substring("/root".Length));

		public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var file = FileOf(uri);
			var cursor = new MatrixCursor(new[] { "_display_name", "_size" });
			cursor.AddRow(new object[] { file.Name, file.Length() });
			return cursor;
		}

		public override string GetType(Android.Net.Uri uri) => "application/octet-stream";

		public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => throw new Java.Lang.UnsupportedOperationException("No external inserts");

		public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) => throw new Java.Lang.UnsupportedOperationException("No external updates");

		public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) => FileOf(uri).Delete() ? 1 : 0;

		public override Android.OS.ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
			=> Android.OS.ParcelFileDescriptor.Open(FileOf(uri), Android.OS.ParcelFileMode.ReadOnly);
	}
}
