/*
 * Lets the user grant the app persistent access to the root of a Kindle storage volume through the
 * system folder picker, and later checks that this access still works. Pick first tries to find
 * the volume's UUID with one scan and, only if that finds nothing, with a second scan. It turns
 * the UUID into a tree URI to preselect in the picker and launches the picker through
 * KindleIntermediateActivity. The first result must be a volume root on the external-storage or
 * MTP documents provider; a persistable read/write grant is then taken and the URI string is
 * returned, and any failure along the way yields None.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Net;
using Android.OS.Storage;
using Android.Provider;
using AndroidX.DocumentFile.Provider;
using Java.Net;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Extensions;
using Ralmetra.Mobile.Kindle.Services;
using Optional;
using Optional.Collections;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace Ralmetra.Mobile.Kindle
{
    internal class KindleDirectoryManager : IKindleDirectoryManager
    {
        /// <summary>
        /// Must be positive, because KindleIntermediateActivity.StartAsync rejects zero and
        /// negative codes.
        /// </summary>
        private const int PickRequestCode = 1;
        private const string ExternalStorageDocsAuthority = "com.android.externalstorage.documents";
        private const string MtpDocsAuthority = "com.android.mtp.documents";
        private const string TreePath = "tree";
        private const string Scheme = "content";
        /// <summary>
        /// A root tree URI has exactly two path segments: the literal tree and the volume's
        /// document ID.
        /// </summary>
        private const int RootPathSegmentsCount = 2;
        private const string Utf8Encoding = "UTF-8";
        public IObservable<Option<string>> Pick()
        {
            var intent = new Intent(Intent.ActionOpenDocumentTree);

            // The initial-URI hint is optional: when neither scan finds a UUID the intent still
            // goes out and the picker opens at its default location. Else takes a function here,
            // so the description scan runs only when the files-dir scan returns None.
            FindKindleUuidUsingExternalFilesDirs()
                .Else(FindKindleUuidUsingStorageDescription)
                .FlatMap(GetKindleRootPath)
                .MatchSome(uri =>
                {
                    var root = DocumentFile.FromTreeUri(Platform.AppContext, uri);

                    this.LogDebug($"{nameof(Pick)} detected document uri: {root.Uri}");
                    intent.PutExtra(DocumentsContract.ExtraInitialUri, root.Uri);
                });

            // Take(1) ends the sequence after the single result the intermediate activity emits,
            // and ProcessResultIntent turns a cancelled or invalid pick into None.
            return KindleIntermediateActivity.StartAsync(intent, PickRequestCode)
                .Take(1)
                .Select(ProcessResultIntent);
        }

        /// <summary>
        /// Reports whether a stored tree URI still resolves to a writable document. A null path is
        /// a caller error and throws, while any failure in parsing or resolving is logged and
        /// reported as false.
        /// </summary>
        public bool HasAccessToDirectory(string directoryPath)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            try
            {
                return DocumentFile.FromTreeUri(Platform.AppContext, Uri.Parse(directoryPath)).CanWrite();
            }
            catch (Exception ex)
            {
                this.LogDebug($"Error has occured in { nameof(HasAccessToDirectory) } : {ex}");

                return false;
            }
        }

        /// <summary>
        /// Yields the granted URI string only when the picker returned data, that URI is a volume
        /// root on an accepted provider, and a content resolver is available.
        /// </summary>
        private Option<string> ProcessResultIntent(Option<Intent> resultIntent) =>
            resultIntent.FlatMap(intent =>
                intent.Data.SomeNotNull()
                    .FlatMap(EnsureKindleRootDirectory)
                    .FlatMap(uri => ObtainPermission(uri, intent.Flags)));

        private Option<Uri> EnsureKindleRootDirectory(Uri uri)
        {
            this.LogDebug(nameof(EnsureKindleRootDirectory) + " " + $"{ nameof(uri) }" + "=" + uri);

            // Both conditions must hold: the provider must be external storage or MTP, and the URI
            // must point at a volume root rather than at a subfolder.
            if ((uri.Authority != ExternalStorageDocsAuthority && uri.Authority != MtpDocsAuthority)
                || !IsRootPath(uri))
            {
                return Option.None<Uri>();
            }

            return Option.Some(uri);
        }

        /// <summary>
        /// The second segment is URL-decoded and split on ':' with empty parts dropped. For
        /// example, ABCD-1234: gives one part and counts as a root, while ABCD-1234:documents gives
        /// two parts and is rejected. Null segments, or any segment count other than two, give
        /// false.
        /// </summary>
        private static bool IsRootPath(Uri uri) =>
            uri.PathSegments.SomeNotNull()
                .Filter(segments => segments.Count == RootPathSegmentsCount)
                .Map(segments => segments[0] == TreePath && URLDecoder.Decode(segments[1], Utf8Encoding)?.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)
                    .Length == 1)
                .ValueOr(false);

        /// <summary>
        /// Only the read and write grant bits of the result intent's flags are passed on, so the
        /// persisted permission covers exactly the access the picker granted. Without a content
        /// resolver no permission is taken and None is returned.
        /// </summary>
        private Option<string> ObtainPermission(Uri uri, ActivityFlags flags) =>
            Platform.AppContext.ContentResolver.SomeNotNull().Map(contentResolver =>
            {
                this.LogDebug($"{nameof(ObtainPermission)} {nameof(flags)}" + "=" + flags);
                contentResolver.TakePersistableUriPermission(uri, flags & (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission));

                return uri.ToString();
            });

        /// <summary>
        /// Walks the storage volumes in order and returns the UUID of the first volume that is not
        /// excluded by IsNonKindleStorageVolume and for which HasExternalFilesDir is false against
        /// the app's external files directories. A missing StorageManager or no match gives None.
        /// </summary>
        private Option<string> FindKindleUuidUsingExternalFilesDirs()
        {
            return (Platform.AppContext.GetSystemService(Context.StorageService) as StorageManager).SomeNotNull()
                .FlatMap(
                    storageManager =>
                    {
                        foreach (StorageVolume storageVolume in storageManager.StorageVolumes)
                        {
                            string description = storageVolume.GetDescription(Platform.AppContext);

                            this.LogDebug($"{nameof(FindKindleUuidUsingExternalFilesDirs)} found storage {storageVolume.Uuid} ({description})");
                            if (storageVolume.IsNonKindleStorageVolume())
                            {
                                continue;
                            }

                            if (!storageVolume.HasExternalFilesDir(
                                    Platform.AppContext.GetExternalFilesDirs(null)))
                            {
                                return Option.Some(storageVolume.Uuid);
                            }
                        }

                        return Option.None<string>();
                    });
        }

        /// <summary>
        /// Fallback scan over the same volumes: after the same exclusion, the first volume whose
        /// description matches the keyword kindle through IsKeywordPartOfDescription supplies the
        /// UUID.
        /// </summary>
        private Option<string> FindKindleUuidUsingStorageDescription()
        {
            return (Platform.AppContext.GetSystemService(Context.StorageService) as StorageManager).SomeNotNull()
                .FlatMap(
                    storageManager =>
                    {
                        foreach (StorageVolume storageVolume in storageManager.StorageVolumes)
                        {
                            string description = storageVolume.GetDescription(Platform.AppContext);

                            this.LogDebug($"{nameof(FindKindleUuidUsingStorageDescription)} found storage {storageVolume.Uuid} ({description})");
                            if (storageVolume.IsNonKindleStorageVolume())
                            {
                                continue;
                            }

                            if (storageVolume.IsKeywordPartOfDescription("kindle"))
                            {
                                return Option.Some(storageVolume.Uuid);
                            }
                        }

                        return Option.None<string>();
                    });
        }

        /// <summary>
        /// Builds a content URI on the external-storage documents authority with the path
        /// tree/&lt;uuid&gt;:, which is the volume's root tree URI. The trailing colon with nothing
        /// after it is what IsRootPath treats as a root. The null-conditional chain turns a null
        /// from any builder step into None.
        /// </summary>
        private static Option<Uri> GetKindleRootPath(string uuid) =>
            (new Uri.Builder()
                .Scheme(Scheme)
                ?.Authority(ExternalStorageDocsAuthority)
                ?.AppendPath(TreePath)
                ?.AppendPath(uuid + ":")
                ?.Build())
                .SomeNotNull();
    }
}
