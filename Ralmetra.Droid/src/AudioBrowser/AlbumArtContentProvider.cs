/*
 * Hands out album-art files as read-only descriptors for content URIs, and treats the URI path
 * directly as a filesystem path. OpenFile is the only working member. It rejects the placeholder
 * source, missing files and files under the app's own data directory. The query and change members
 * ignore their input and return null or zero, so the provider never exposes or alters rows.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Java.IO;
using Ralmetra.Mobile.Common;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.AudioBrowser
{
    [ContentProvider(new[] { "ralmetra.android.main.AlbumArtContentProvider" }, Exported = true)]
    public class AlbumArtContentProvider : ContentProvider
    {
        public override ParcelFileDescriptor OpenFile(global::Android.Net.Uri uri, string mode)
        {
            // Each Filter turns the option into None when its test fails, and any None ends in
            // FileNotFoundException, so callers never get a null descriptor. The placeholder check
            // runs before a File is built, and the existence check runs before the path is
            // resolved.
            var file = uri.Path
                .SomeNotNull()
                .Filter(path => path != Consts.PlaceholderSource)
                .Map(path => new Java.IO.File(path))
                .Filter(file => file.Exists())
                .Filter(file => !IsInPrivateStorage(file))
                .ValueOr(() => throw new FileNotFoundException($"Cannot open file {uri}"));

            return ParcelFileDescriptor.Open(file, ParcelFileMode.ReadOnly);
        }

        private bool IsInPrivateStorage(Java.IO.File file)
        {
            // The canonical path resolves ".." parts and symbolic links, so the folder test
            // compares the file's real location rather than the text of the URI.
            var path = file.CanonicalPath;
            // Shared storage, where the covers lie, is never private.
            return IsUnder(path, Context.ApplicationInfo.DataDir)
                && !IsUnder(path, global::Android.OS.Environment.ExternalStorageDirectory.Path);
        }

        private static bool IsUnder(string path, string folder)
        {
            var root = new Java.IO.File(folder).CanonicalPath;
            // The separator keeps sibling folders from matching: with root "/data/user/0/app", the
            // path "/data/user/0/app2/x" fails because it does not start with "/data/user/0/app/".
            return path == root
                || path.StartsWith(root + Java.IO.File.Separator, System.StringComparison.Ordinal);
        }

        public override int Delete(global::Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            return 0;
        }

        public override string GetType(global::Android.Net.Uri uri)
        {
            return null;
        }

        public override global::Android.Net.Uri Insert(global::Android.Net.Uri uri, ContentValues values)
        {
            return null;
        }

        // Returning true reports that the provider loaded; it has no setup work to do.
        public override bool OnCreate()
        {
            return true;
        }

        public override ICursor Query(global::Android.Net.Uri uri,
                                      string[] projection,
                                      string selection,
                                      string[] selectionArgs,
                                      string sortOrder)
        {
            return null;
        }

        public override int Update(global::Android.Net.Uri uri,
                                   ContentValues values,
                                   string selection,
                                   string[] selectionArgs)
        {
            return 0;
        }
    }
}
