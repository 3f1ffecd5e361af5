using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ralmetra.Core.MobiSlim;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Tools;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.FileSystem
{
    /// <summary>
    /// Lays out storage as one directory per book under rootDir, holding cover.jpg and one .azw
    /// file per reading device. Tasks started by StoreBookContentAsync register their cancellation
    /// sources here.
    /// </summary>
    public sealed class BookStorage : IBooksStorage
    {
        private string rootDir;

        private const string CoverFileName = "cover.jpg";

        private readonly IFileHelper _fileHelper = new FileHelper();

        private List<CancellationTokenSource> taskTokenSources = new List<CancellationTokenSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BookStorage"/> class.
        /// </summary>
        /// <param name="rootDir">The root dir.</param>
        /// <exception cref="ArgumentNullException">rootDir</exception>
        public BookStorage(string rootDir)
        {
            if (string.IsNullOrWhiteSpace(rootDir))
            {
                throw new ArgumentNullException(nameof(rootDir));
            }

            // Rejects roots longer than 170 characters, because the book directory name and file
            // name are appended to this root for every stored file.
            if (rootDir.Length > 170)
            {
                throw new ArgumentOutOfRangeException(nameof(rootDir), rootDir, $"path is too long. Max allowed length is 170, actual length is {rootDir.Length}");
            }

            Initialize(rootDir);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BookStorage"/> class.
        /// </summary>
        public BookStorage()
        {
            // The default root is a fixed folder under the user's local application data.
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralmetra dla Kindle");
            Initialize(directory);
        }

        /// <summary>
        /// Trys the cancel tasks.
        /// </summary>
        public void TryCancelTasks()
        {
            if(taskTokenSources == null)
            {
                this.LogError("TryCancelTasks taskTokens is null");
            }

            if (taskTokenSources.Any())
            {
                this.LogDebug($"{nameof(TryCancelTasks)} tasks to cancel: {taskTokenSources.Count}");
            }

            foreach (var taskToken in taskTokenSources)
            {
                try
                {
                    taskToken.Cancel();
                }
                catch (Exception e)
                {
                    this.LogReport(e, "TryCancelTasks exception");
                }
            }
        }

        private void Initialize(string dir)
        {
            // Resolves a relative root against the current directory once, so later paths do not
            // change if the current directory changes.
            if (!Path.IsPathRooted(dir))
            {
                dir = Path.GetFullPath(dir);
            }

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            this.LogDebug("root dir is " + dir);

            rootDir = dir;
        }

        /// <summary>
        /// Gets the full path of the book's directory.
        /// </summary>
        /// <param name="bookId">The book id.</param>
        /// <returns></returns>
        private string GetBooksDirectoryFullName(long bookId)
        {
            return Path.Combine(rootDir, _fileHelper.GetBookDirectoryName(bookId));
        }

        /// <summary>
        /// Creates the books directory if not exists.
        /// </summary>
        /// <param name="bookId">The book id.</param>
        /// <returns></returns>
        private string EnsureBooksDirectory(long bookId)
        {
            // Every path helper built on this creates the book directory as a side effect, even
            // for read-only queries.
            var booksFolder = GetBooksDirectoryFullName(bookId);
            if (!Directory.Exists(booksFolder))
            {
                Directory.CreateDirectory(booksFolder);
            }

            return booksFolder;
        }

        /// <summary>
        /// Gets the path for book cover file.
        /// </summary>
        /// <param name="bookId">The book id.</param>
        /// <returns></returns>
        public string GetCoverPath(long bookId)
        {
            var directory = EnsureBooksDirectory(bookId);
            return Path.Combine(directory, CoverFileName);
        }

        private string GetDeviceFileName(KindleDevice device)
        {
            // The device serial, with dashes and spaces removed, becomes the file name. For
            // example "AB-12 34" gives "AB1234.azw".
            return device.Serial.Replace("-", string.Empty).Replace(" ", string.Empty) + ".azw";
        }

        /// <summary>
        /// Gets the path for a book content for a specific device.
        /// </summary>
        /// <param name="bookId">The book id.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private string GetContentPath(long bookId, KindleDevice device)
        {
            var directory = EnsureBooksDirectory(bookId);


            var fileName = GetDeviceFileName(device);

            return Path.Combine(directory, fileName);
        }

        /// <summary>
        /// Stores the book content.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <param name="device">The device.</param>
        /// <param name="book">The book.</param>
        /// <param name="force">overwrites existing file if True or resume</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        /// <exception cref="ArgumentNullException">book
        /// or
        /// device</exception>
        /// <exception cref="ArgumentException">book is empty - book
        /// or
        /// book stream is not readable - book</exception>
        async Task IBooksStorage.StoreBookContentAsync(long bookId, KindleDevice device, Stream book, bool force)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            if (book == null)
            {
                throw new ArgumentNullException(nameof(book));
            }

            // Reading Length needs a seekable stream. A stream that cannot seek throws here,
            // before the readability check below.
            if (book.Length == 0)
            {
                throw new ArgumentException("book is empty", nameof(book));
            }

            if (!book.CanRead)
            {
                throw new ArgumentException("book stream is not readable", nameof(book));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var contentPath = GetContentPath(bookId, device);
            var fileInfo = new FileInfo(contentPath);
            long currentSize = 0L;
            // An existing file shorter than the source means the earlier download was interrupted.
            // A file of the same length or longer cannot be resumed and is rewritten from the
            // start.
            if (fileInfo.Exists)
            {
                currentSize = fileInfo.Length;
                if (currentSize >= book.Length)//check file size preventing resume crash when for some reason file size is invalid
                {
                    force = true;
                }
            }

            // Create truncates an existing file. Append keeps the bytes already stored and writes after them.
            FileMode mode = force ? FileMode.Create : FileMode.Append;
            // When resuming, the source skips the bytes already on disk. For example, with 3000 of
            // 10000 bytes stored, copying restarts at source position 3000.
            if (!force && currentSize > 0L)
            {
                book.Position = currentSize;
            }

            // FileShare.Delete lets RemoveBookAsync delete the file while a download is still
            // writing it.
            using (var target = File.Open(contentPath, mode, FileAccess.Write, FileShare.Delete))
            {
                var taskTokenSource = new CancellationTokenSource();
                var token = taskTokenSource.Token;
                // Copies in 4 KB chunks. The token lets TryCancelTasks stop the copy.
                var copyTask = book.CopyToAsync(target, 4 * 1024, token);
                // The source is registered only while the copy runs and is removed once the copy
                // completes.
                this.taskTokenSources?.Add(taskTokenSource);
                await copyTask;
                this.taskTokenSources?.Remove(taskTokenSource);
            }
        }

        /// <summary>
        /// Gets the book cover path.
        /// </summary>
        /// <param name="bookId">The book id</param>
        /// <returns>path or null if not stored</returns>
        Task<string> IBooksStorage.GetBookCoverPathAsync(long bookId)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            var coverPath = GetCoverPath(bookId);
            if (!File.Exists(coverPath))
            {
                return Task.FromResult((string)null);
            }

            return Task.FromResult(coverPath);
        }

        /// <summary>
        /// Opens a read-only stream of book content.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        /// <exception cref="ArgumentNullException">device</exception>
        Task<Stream> IBooksStorage.OpenBookAsync(long bookId, KindleDevice device)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var contentPath = GetContentPath(bookId, device);

            if (!File.Exists(contentPath))
            {
                return Task.FromResult((Stream)null);
            }

            return Task.FromResult((Stream)File.OpenRead(contentPath));
        }

        /// <summary>
        /// Removes a book (all files) from storage.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        Task IBooksStorage.RemoveBookAsync(long bookId)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            // Deletes the whole book directory, which removes the cover and the copies for every
            // device.
            var bookDirectory = EnsureBooksDirectory(bookId);
            if (Directory.Exists(bookDirectory))
            {
                Directory.Delete(bookDirectory, true);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Removes a book content (all formats for the sepcified device) from storage.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        /// <exception cref="ArgumentNullException">device</exception>
        Task IBooksStorage.RemoveBookAsync(long bookId, KindleDevice device)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var contentPath = GetContentPath(bookId, device);

            if (File.Exists(contentPath))
            {
                File.Delete(contentPath);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Updates the book licenses for given device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="bookIds">list of books ids which licences was changed for given device</param>
        /// <param name="expiration">The expiration.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">device</exception>
        async Task IBooksStorage.UpdateBookLicensesAsync(KindleDevice device, long[] bookIds, DateTime expiration)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Visits every book directory, not only those in bookIds. Whether a file belongs to a
            // listed book is decided from its header in TryUpdateBookLicense.
            var directories = Directory.GetDirectories(rootDir);
            foreach (var dir in directories)
            {
                var contentPath = Path.Combine(dir, GetDeviceFileName(device));
                if (File.Exists(contentPath))
                {
                    // An expiry earlier than the local current time deletes this device's copy in
                    // every book directory, whether or not its id is in bookIds.
                    if (expiration < DateTime.Now)
                    {
                        File.Delete(contentPath);
                    }
                    else
                    {
                        await TryUpdateBookLicense(contentPath, expiration, bookIds);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the licence end date inside one stored file. Any failure is logged and
        /// swallowed, so one unreadable file does not stop the loop over the other books.
        /// </summary>
        private async Task TryUpdateBookLicense(string contentPath, DateTime expiration, long[] bookIds)
        {
            try
            {
                SlimMobiFile mobi;
                this.LogDebug($"updating expiration of file {contentPath} to {expiration}");
                // The file is opened for read and write because the header is loaded and then
                // updated through the same stream.
                using (var file = File.Open(contentPath, FileMode.Open, FileAccess.ReadWrite))
                {
                    mobi = await SlimMobiFile.LoadAsync(file);
                    //we should update only book which current user is the owner - so the id header is the same as bookIds
                    if (mobi.PrimaryHeader.RalmetraBookId.HasValue && bookIds.Any(id => id == mobi.PrimaryHeader.RalmetraBookId.Value))
                    {
                        var currentDate = mobi.PrimaryHeader.EndLicenseDate;
                        this.LogDebug($"current expiration is {currentDate}");
                        await mobi.UpdateLicenseEndAsync(expiration);
                    }
                    else
                    {
                        this.LogDebug($"Not updating license for book {mobi.Title}, id={mobi.PrimaryHeader.RalmetraBookId} - current user doesn't have it.");
                    }
                }
            }
            catch (Exception e)
            {
                this.LogWarning("failed to update license in local file " + contentPath);
                this.LogReport(e, "TryUpdateBookLicense exception");
            }
        }

        /// <summary>
        /// Checks whether the content is stored and returns its file size.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        /// <exception cref="ArgumentNullException">device</exception>
        long? IBooksStorage.ContentIsStored(long bookId, KindleDevice device)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var info = new FileInfo(GetContentPath(bookId, device));

            if (!info.Exists)
            {
                return null;
            }

            return info.Length;
        }

        /// <summary>
        /// Checks whether a non-trivial cover file is stored.
        /// </summary>
        /// <param name="bookId">The book identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">bookId - must be positive</exception>
        bool IBooksStorage.CoverIsStored(long bookId)
        {
            if (bookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            }

            var info = new FileInfo(GetCoverPath(bookId));

            // A cover file of 100 bytes or less is treated as not stored, so a truncated or
            // placeholder cover is fetched again.
            return info.Exists && info.Length > (100);
        }

        /// <summary>
        /// Clears the storage dir, keeping db.json and the log directory,
        /// and initializes it once again.
        /// </summary>
        async Task IBooksStorage.ClearAsync()
        {
            // Deletes everything under the root except db.json in the root itself and the "logs"
            // subdirectory.
            await Task.Run(() =>
            {
                foreach (var filename in Directory.EnumerateFiles(rootDir))
                {
                    string fname = Path.GetFileName(filename);
                    if (fname != "db.json")
                    {
                        File.Delete(filename);
                    }
                }
                foreach (var subDir in Directory.GetDirectories(rootDir))
                {
                    if (Path.GetFileName(subDir) != "logs")
                    {
                        Directory.Delete(subDir, true);
                    }
                }
            });

            // Runs again so the root exists and rootDir is set after clearing.
            Initialize(rootDir);
        }

        /// <summary>
        /// Gets the absolute path of a file stored in the storage.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">fileName</exception>
        string IBooksStorage.GetAbsolutePath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Path.Combine returns fileName unchanged when it is already a rooted path, so the
            // result is then not under rootDir.
            return Path.Combine(rootDir, fileName);
        }
    }
}
