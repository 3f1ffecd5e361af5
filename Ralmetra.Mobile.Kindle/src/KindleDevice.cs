/*
 * Reads and writes publications on a Kindle mounted through an Android storage-access tree URI,
 * working inside a "documents" subdirectory under that root. Listing opens each .azw, .azw3 or
 * .mobi file, parses its MOBI header and yields only files that carry the watermark tag and a book
 * id. Deleting works on file names that equal remote ids, and storing replaces any file of the
 * same name. License updates copy each file to app-private storage, patch it there, then stream it
 * back over the original. Reading stats prefer the newest stats file inside "<id>.sdr" and fall
 * back to "<id>.mbp". Most failures are logged or published as sync events and become empty
 * options rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.Net;
using AndroidX.DocumentFile.Provider;

using Ralmetra.Core.MobiSlim;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Common.Stats;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.Kindle.Extensions;
using Ralmetra.Mobile.Kindle.Exceptions;

using Optional;
using Optional.Collections;
using Optional.Unsafe;

using Exception = System.Exception;
using Uri = Android.Net.Uri;
using EssentialsPlatform = Xamarin.Essentials.Platform;

namespace Ralmetra.Mobile.Kindle
{
    /// <summary>
    /// Holds no instance state; the public methods get the root path or file URIs as arguments and
    /// resolve them again on every call.
    /// </summary>
    internal class KindleDevice : IKindleDevice
    {
        private const string DocumentsDirectoryName = "documents";

        private const string SdrExtension = ".sdr";
        private const string MbpStatsExtension = ".mbp";
        private const string MbsStatsExtension = ".mbs";

        /// <summary>
        /// Extensions are compared exactly, including the leading dot that Path.GetExtension
        /// returns, with the list's default case-sensitive comparison, so "book.AZW" is skipped.
        /// </summary>
        private static readonly List<string> SupportedFileExtensions = new List<string> { ".azw", ".azw3", ".mobi" };

        public void DeleteRalmetraPublications(string rootPath, IReadOnlyCollection<long> publicationRemoteIds)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));
            if (publicationRemoteIds == null) throw new ArgumentNullException(nameof(publicationRemoteIds));

            // rootPath must be a tree URI string, because GetDocumentsDirectory builds its
            // DocumentFile with FromTreeUri. If no documents directory exists, nothing is deleted
            // and no progress is published.
            var uri = Uri.Parse(rootPath);
            GetDocumentsDirectory(uri).MatchSome(
                documentsDirectory =>
                {
                    DeleteRalmetraPublications(documentsDirectory, publicationRemoteIds);
                });
        }

        private void DeleteRalmetraPublications(DocumentFile documentsDirectory, IReadOnlyCollection<long> publicationRemoteIds)
        {
            // The files are collected into a list so that the total count is known before the
            // progress percentages are computed.
            var files = documentsDirectory.ListFiles()
                .Where(x => x.IsFile && HasSupportedFileExtension(x.Name))
                .ToList();

            for (var i = 0; i < files.Count; ++i)
            {
                DocumentFile publicationFile = files[i];
                // Progress is published before file i is handled, so for 4 files the values are 0,
                // 25, 50 and 75; 100 is never sent from here.
                KindleSyncEvents.ContentDeleteProgress.Publish((int)(100 * i / (double)files.Count));

                // Only files whose base name parses as a long that is in the requested set are
                // deleted, e.g. "12345.azw" with 12345 in publicationRemoteIds; other books are
                // left alone.
                string publicationName = Path.GetFileNameWithoutExtension(publicationFile.Name);
                if (long.TryParse(publicationName, out var parsedRemoteId) && publicationRemoteIds.Contains(parsedRemoteId))
                {
                    // A false result is only logged, and the loop moves on to the next file.
                    bool isDeleted = publicationFile.Delete();
                    this.LogDebug($"DeleteRalmetraPublications publication id={parsedRemoteId} deleted={isDeleted}");
                }
            }
        }

        public IEnumerable<IKindlePublicationOnDevice> ListRalmetraPublications(string rootPath)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));

            var rootDirectoryUri = Uri.Parse(rootPath);

            // A missing documents directory gives an empty sequence rather than an error.
            // ListPublications is an iterator, so files are opened and parsed lazily as the caller
            // enumerates.
            return GetDocumentsDirectory(rootDirectoryUri)
                .Map(ListPublications)
                .ValueOr(Enumerable.Empty<IKindlePublicationOnDevice>());
        }

        private static Option<DocumentFile> GetDocumentsDirectory(Uri rootDirectoryUri)
        {
            // Only direct children of the root are checked, and the first directory whose name
            // equals "documents" ignoring case is used.
            return DocumentFile.FromTreeUri(EssentialsPlatform.AppContext, rootDirectoryUri)
                .ListFiles()
                .FirstOrNone(documentFile => documentFile.IsDirectory && DocumentsDirectoryName.Equals(documentFile.Name, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<IKindlePublicationOnDevice> ListPublications(DocumentFile documentsDirectory)
        {
            var publicationFiles = documentsDirectory.ListFiles()
                .Where(x => x.IsFile && HasSupportedFileExtension(x.Name));

            foreach (var publicationFile in publicationFiles)
            {
                // Files that fail to open or parse, lack the watermark or lack a book id come back
                // as None and are skipped.
                Option<KindlePublicationOnDevice> publication = ReadPublicationMetadata(publicationFile);

                if (publication.HasValue)
                {
                    yield return publication.ValueOrFailure();
                }
            }
        }

        private static bool HasSupportedFileExtension(string fileName)
        {
            var ext = Path.GetExtension(fileName);
            return SupportedFileExtensions.Contains(ext);
        }

        private Option<KindlePublicationOnDevice> ReadPublicationMetadata(DocumentFile publicationFile)
        {
            // If the content resolver or the stream is null, the result is None and no parse is
            // attempted.
            return OpenInputStream(publicationFile).FlatMap(fileStream =>
            {
                try
                {
                    SlimMobiFile mobiFile = SlimMobiFile.Load(fileStream);
                    // The book id is looked up only after the watermark check, so a watermarked
                    // file without an id still yields None.
                    if (HasRalmetraWatermarkTag(mobiFile))
                    {
                        Option<long> bookId = GetRalmetraBookId(mobiFile);
                        // The document URI string stored here is what UpdatePublicationsLicense
                        // later parses back into a DocumentFile. A missing title becomes an empty
                        // string and does not drop the publication.
                        return bookId.Match(
                            some: id => new KindlePublicationOnDevice(
                                id,
                                publicationFile.Uri.ToString(),
                                GetRalmetraTitle(mobiFile)
                            ).Some(),
                            none: Option.None<KindlePublicationOnDevice>
                        );
                    }
                }
                catch (Exception ex)
                {
                    // Parse failures are swallowed so that one unreadable file does not stop the
                    // whole listing.
                    this.LogDebug($"ReadPublicationMetadata exception: {ex}");
                }
                finally
                {
                    // The stream is closed on every path, including the return from inside the
                    // watermark branch.
                    fileStream.Close();
                }

                return Option.None<KindlePublicationOnDevice>();
            });
        }

        private static Option<Stream> OpenInputStream(DocumentFile documentFile)
        {
            return EssentialsPlatform.AppContext.ContentResolver.SomeNotNull().FlatMap(contentResolver => contentResolver.OpenInputStream(documentFile.Uri).SomeNotNull());
        }

        private static Option<Stream> OpenOutputStream(DocumentFile documentFile)
        {
            return EssentialsPlatform.AppContext.ContentResolver.SomeNotNull().FlatMap(contentResolver => contentResolver.OpenOutputStream(documentFile.Uri).SomeNotNull());
        }

        private static Option<long> GetRalmetraBookId(SlimMobiFile mobiFile)
        {
            // A null primary header and an absent id both give None.
            return mobiFile.PrimaryHeader.SomeNotNull().FlatMap(x => x.RalmetraBookId.ToOption());
        }

        private static string GetRalmetraTitle(SlimMobiFile mobiFile)
        {
            return mobiFile.PrimaryHeader.SomeNotNull().FlatMap(x => x.ReadTitle().SomeNotNull()).ValueOr(string.Empty);
        }

        private static bool HasRalmetraWatermarkTag(SlimMobiFile mobiFile)
        {
            return mobiFile.PrimaryHeader.SomeNotNull().Map(x => x.HasRalmetraWmTag).ValueOr(false);
        }

        public void StorePublication(string rootPath, string fileName, Stream dataStream)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            if (dataStream == null) throw new ArgumentNullException(nameof(dataStream));

            var rootUri = Uri.Parse(rootPath);
            // If the documents directory is missing it is created under the root. If creation
            // returns null, the whole store does nothing and raises no error.
            Option<DocumentFile> documentsDirectory = GetDocumentsDirectory(rootUri);
            documentsDirectory = documentsDirectory.Else(() => CreateDocumentsDirectory(rootUri));
            // After this step the variable holds the newly created publication file, not the
            // directory. Deleting first makes the new file replace any earlier copy with the same
            // name.
            documentsDirectory = documentsDirectory.FlatMap(documentsDirectory =>
            {
                // delete file if exist
                DeletePublicationFile(documentsDirectory, fileName);

                // create file
                return CreatePublicationFile(documentsDirectory, fileName);
            });

            documentsDirectory.MatchSome(
                mobiFile =>
                {
                    // Nothing is written if any earlier step yielded None.
                    mobiFile.Uri.WriteContent(dataStream);
                }
            );
        }

        public void UpdatePublicationsLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice, DateTimeOffset expirationDate)
        {
            if (publicationsOnDevice == null) throw new ArgumentNullException(nameof(publicationsOnDevice));

            foreach (var publicationOnDevice in publicationsOnDevice)
            {
                this.LogDebug("UpdatePublicationsLicense file path: " + publicationOnDevice.FilePath);
                // FilePath is the document URI string recorded when the publication was listed.
                var documentFile = DocumentFile.FromTreeUri(EssentialsPlatform.AppContext, Uri.Parse(publicationOnDevice.FilePath));
                // Every publication reuses the same temp.azw in the app files directory, and
                // FileMode.Create truncates it each time, so publications are handled strictly one
                // after another. Only a failed copy to local storage is reported in the none
                // branch; update and copy-back failures publish the same event from their own
                // catch blocks.
                CopyFileToLocalPath(documentFile, "temp.azw")
                    .Match(
                        localFilePath =>
                        {
                            UpdateLicense(localFilePath, publicationOnDevice, expirationDate);

                            // Copy-back runs after UpdateLicense whether or not the update
                            // succeeded or the id matched.
                            CopyFileBackToPublicationPath(documentFile, localFilePath, publicationOnDevice);

                            if (File.Exists(localFilePath))
                            {
                                File.Delete(localFilePath);
                            }
                        },
                        () => KindleSyncEvents.LicenseUpdateError.Publish(publicationOnDevice.RemoteId, publicationOnDevice.Title)
                    );
            }
        }

        private Option<string> CopyFileToLocalPath(DocumentFile documentFile, string temporaryAzwFileName)
        {
            return OpenInputStream(documentFile).FlatMap(inputStream =>
            {
                try
                {
                    // A null FilesDir gives None, which the caller reports as a license update
                    // error.
                    return EssentialsPlatform.AppContext.FilesDir.SomeNotNull().Map(
                        dir =>
                        {
                            string tempLocalFilePath = System.IO.Path.Combine(dir.AbsolutePath, temporaryAzwFileName);
                            // The using declaration closes the temp file when the lambda ends,
                            // before its path is returned.
                            using var tempFile = File.Open(tempLocalFilePath, FileMode.Create, FileAccess.ReadWrite);
                            inputStream.CopyTo(tempFile);
                            return tempLocalFilePath;
                        }
                    );
                }
                catch (Exception ex)
                {
                    this.LogDebug($"ReadPublicationMetadata exception: {ex}");
                    return Option.None<string>();
                }
                finally
                {
                    // The input stream is closed on every path, including after an exception.
                    inputStream.Close();
                }
            });
        }

        private void UpdateLicense(string localFilePath, IKindlePublicationOnDevice publicationOnDevice, DateTimeOffset expirationDate)
        {
            try
            {
                // The using declaration keeps the handle open for the whole method, so it covers
                // the UpdateLicenseEnd call as well.
                using var tempFile = File.Open(localFilePath, FileMode.Open, FileAccess.ReadWrite);
                this.LogDebug("Load file to update its license");
                SlimMobiFile mobiFile = SlimMobiFile.Load(tempFile);

                // The license is changed only when the embedded book id equals the publication's
                // RemoteId. A mismatch or a missing id leaves the file untouched and reports no
                // error.
                if (GetRalmetraBookId(mobiFile).Map(id => id == publicationOnDevice.RemoteId).ValueOr(false))
                {
                    // .DateTime drops the offset and passes only the clock time from
                    // expirationDate.
                    mobiFile.UpdateLicenseEnd(expirationDate.DateTime);
                }
            }
            catch (Exception ex)
            {
                this.LogDebug($"UpdateLicense exception: {ex}");
                KindleSyncEvents.LicenseUpdateError.Publish(publicationOnDevice.RemoteId, publicationOnDevice.Title);
            }
        }

        private void CopyFileBackToPublicationPath(
            DocumentFile documentFile,
            string localFilePath,
            IKindlePublicationOnDevice publication
        )
        {
            // If no output stream can be opened, nothing is copied and no error is published.
            OpenOutputStream(documentFile).MatchSome(outputStream =>
            {
                try
                {
                    using (var localOutputStream = File.OpenRead(localFilePath))
                    {
                        this.LogDebug("Copy the modified local file back to the source file");
                        // The whole local file is copied into the document's output stream.
                        localOutputStream.CopyTo(outputStream);
                    }
                }
                catch (Exception ex)
                {
                    this.LogDebug($"CopyFileBackToPublicationPath exception: {ex}");
                    KindleSyncEvents.LicenseUpdateError.Publish(publication.RemoteId, publication.Title);
                }
                finally
                {
                    outputStream.Close();
                }
            });
        }

        public Option<ReadLocation> GetReadingStats(string rootPath, long publicationId)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));

            // GetMbpMeta is an argument to Else, so the .mbp lookup runs even when the .sdr lookup
            // succeeds; the .sdr result is still preferred.
            Option<DocumentFile> documentFile = GetSdrMeta(rootPath, publicationId);
            documentFile = documentFile.Else(GetMbpMeta(rootPath, publicationId));

            return documentFile.FlatMap(
                x =>
                {
                    return GetReadLocationFromMeta(x, publicationId);
                }
            );
        }

        /// <summary>
        /// Resolves "&lt;root&gt;/documents/&lt;id&gt;.sdr" with FindFile, then picks the newest
        /// stats file inside that directory.
        /// </summary>
        private Option<DocumentFile> GetSdrMeta(string rootPath, long publicationId)
        {
            this.LogDebug($"GetSdrMeta for {nameof(rootPath)} {rootPath} and {nameof(publicationId)} {publicationId}");
            return Uri.Parse(rootPath)
                .SomeNotNull()
                .FlatMap(
                    uri =>
                    {
                        var documentsDirectory = DocumentFile.FromTreeUri(EssentialsPlatform.AppContext, uri)
                            .FindFile(DocumentsDirectoryName)
                            .SomeNotNull();

                        return documentsDirectory.FlatMap(
                            x =>
                            {
                                return x.FindFile($"{publicationId}{SdrExtension}")
                                    .SomeNotNull();
                            }
                        );
                    }
                )
                .FlatMap(GetLastModifiedFile);
        }

        private Option<DocumentFile> GetLastModifiedFile(DocumentFile documentFile)
        {
            // If "<id>.sdr" is a file and not a directory, this throws, and GetReadingStats does
            // not catch the exception.
            if (!documentFile.IsDirectory)
            {
                throw new InvalidOperationException($"DocumentFile {documentFile.Name} has to be a directory");
            }

            var files = documentFile.ListFiles();

            if (files.IsEmpty())
            {
                return Option.None<DocumentFile>();
            }

            // The search starts from the first entry, whatever its type, so if no reading-stats
            // file reports a date above 0, that first entry is returned. Example: entries a (not a
            // stats file), b dated 100 and c dated 200 (both stats files) give c; with only a
            // present, a is returned.
            DocumentFile newestFile = files.First();
            long newestDate = 0;

            foreach (var file in files)
            {
                if (file.IsReadingStatsFile())
                {
                    file.GetLastModifiedDate().MatchSome(
                        lastModifiedDate =>
                        {
                            // On a tie the earlier file is kept, because only a strictly later
                            // date replaces it.
                            if (lastModifiedDate <= newestDate)
                            {
                                return;
                            }

                            newestFile = file;
                            newestDate = lastModifiedDate;
                        }
                    );
                }
            }

            return newestFile.Some();
        }

        /// <summary>
        /// Looks for a file "&lt;id&gt;.mbp" directly in the documents directory, with no directory
        /// scan as on the .sdr path.
        /// </summary>
        private Option<DocumentFile> GetMbpMeta(string rootPath, long publicationId)
        {
            this.LogDebug($"GetMbpMeta for {nameof(rootPath)} {rootPath} and {nameof(publicationId)} {publicationId}");
            return Uri.Parse(rootPath)
                .SomeNotNull()
                .FlatMap(
                    uri =>
                    {
                        var documentsDirectory = DocumentFile.FromTreeUri(EssentialsPlatform.AppContext, uri)
                            .FindFile(DocumentsDirectoryName)
                            .SomeNotNull();

                        return documentsDirectory.FlatMap(
                            x =>
                            {
                                return x.FindFile($"{publicationId}{MbpStatsExtension}")
                                    .SomeNotNull();
                            }
                        );
                    }
                );
        }

        private Option<ReadLocation> GetReadLocationFromMeta(DocumentFile documentFile, long publicationId)
        {
            string extension = documentFile.GetExtensionName();

            return OpenInputStream(documentFile).FlatMap(inputStream =>
            {
                try
                {
                    // .mbs and .mbp files each go to their own parser. Any other extension, for
                    // example another file picked from the .sdr directory, throws here; the catch
                    // turns it into None.
                    switch (extension)
                    {
                        case MbsStatsExtension:
                            this.LogDebug("Processing .mbs file");
                            return MbsProcessor.ProcessMeta(publicationId, inputStream);
                        case MbpStatsExtension:
                            this.LogDebug("Processing .mbp file");
                            return MbpProcessor.ProcessMeta(publicationId, inputStream);
                        default:
                            throw new UnknownReadLocationFileException(extension);
                    }
                }
                catch (Exception ex)
                {
                    this.LogDebug($"ReadPublicationMetadata exception: {ex}");
                    return Option.None<ReadLocation>();
                }
                finally
                {
                    inputStream.Close();
                }
            });
        }

        /// <summary>
        /// Returns None when the provider returns null for the new directory.
        /// </summary>
        private static Option<DocumentFile> CreateDocumentsDirectory(Uri rootDirectoryUri)
        {
            return DocumentFile.FromTreeUri(EssentialsPlatform.AppContext, rootDirectoryUri)
                .CreateDirectory(DocumentsDirectoryName)
                .SomeNotNull();
        }

        private static void DeletePublicationFile(DocumentFile documentsDirectory, string fileName)
        {
            Option<DocumentFile> documentFile = documentsDirectory.FindFile(fileName).SomeNotNull();
            // The result of Delete is ignored.
            documentFile.MatchSome(x => x.Delete());
        }

        private static Option<DocumentFile> CreatePublicationFile(DocumentFile documentsDirectory, string fileName)
        {
            // The file is created with a generic binary MIME type, and a null result from the
            // provider becomes None.
            return documentsDirectory.CreateFile("application/octet-stream", fileName).SomeNotNull();
        }
    }
}
