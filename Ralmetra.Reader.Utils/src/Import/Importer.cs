/*
 * Imports a local book file. DoImport is called directly by Import or on a new thread by
 * StartImport. It names a DocumentInfo from the file's metadata, checks for a duplicate by title
 * and author, and saves document and version records. It then copies the file into a new content
 * directory, reporting progress through the StreamSaveProgress overrides, saves a ContentInfo with
 * an MD5 hash and tries to write a cover. Each step goes through FireEvent, which hands
 * OnStateChange handlers a fresh copy of lastArgs and lets them cancel. On failure, Rollback uses
 * the last event's arguments to delete what was created.
 */
using System;
using System.IO;
using System.Threading;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Sync;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Imports content from external storage to local database and content storage.
    /// </summary>
    public class Importer : StreamSaveProgress, IImporter
    {
        /// <summary>
        /// Consulted by GetDocumentName and GetDocumentAuthor only when the file has metadata but
        /// an empty title or author. It is null when the parameterless constructor is used.
        /// </summary>
        private readonly IFallbackMetaRetriever fallbackTitleRetriever;

        /// <value><c>userState</c> - whatever you pass to Importer.StartImport()</value>
        private object userState;
        
        // ids of imported books start from this value
        internal const long MinImportedBookId = 20000000000; // 2*10^10

        /// <value><c>importState</c> - Importer state.</value>
        private ImportState importState;
        /// <summary>
        /// Bytes copied so far in the current file copy. OnWriteStarted resets it and
        /// OnBytesWritten adds to it.
        /// </summary>
        private int totalWritten;
        /// <summary>
        /// Length of the source file, cast to int in DoImport before copying. It is the divisor for
        /// the copy percentage.
        /// </summary>
        private int fileSize;
        /// <summary>
        /// Held while CurrentState is set and handlers run, and while CurrentState is read, so a
        /// reader on another thread waits until the handlers of the current event return.
        /// </summary>
        private readonly object stateLock = new object();
        /// <summary>
        /// Arguments of the most recent event. FireEvent clones it for the next event, DoImport
        /// passes it to Rollback on duplicates, and LastImportedIssue reads its Version.
        /// </summary>
        private ImportEventArgs lastArgs = new ImportEventArgs();
        /// <summary>
        /// True only while the import updates an existing duplicate. Rollback reads it and keeps
        /// the existing records in place.
        /// </summary>
        private bool updatingExisting;

        /// <summary>
        /// Used by ImporterFactory. With ASK and no override of AskDuplicateImport, a duplicate
        /// ends up treated as USE_EXISTING.
        /// </summary>
        public Importer()
        {
            DuplicateAction = DuplicateDetectedAction.ASK;
        }
        
        /// <summary>
        /// Leaves DuplicateAction at the default value of its enum type, not ASK as the
        /// parameterless constructor sets.
        /// </summary>
        public Importer(IFallbackMetaRetriever fallbackTitleRetriever) {
            this.fallbackTitleRetriever = fallbackTitleRetriever;
        }

        public DuplicateDetectedAction DuplicateAction { get; set; }

        public void StartImport(string filePath, ContentType type)
        {
            StartImport(filePath, type, null);
        }

        public void StartImport(string filePath, ContentType type, Object usrState)
        {
            // The work runs on a new thread, so results reach the caller only through
            // OnStateChange events, not a return value.
            var t = new Thread (() =>
            {
                // Set inside the thread so that FireEvent stamps it on each event's UserState. It
                // is cleared when the import ends.
                userState = usrState;
                try
                {
                    DoImport(filePath, type, true);
                }
                catch (Exception ex)
                {
                    // Catches exceptions DoImport throws before its own try block, such as invalid
                    // arguments or a missing file, and reports them as a FAILED event instead of
                    // letting them escape the thread.
                    FireEvent(ImportState.FAILED, ex);
                }
                finally
                {
                    userState = null;
                }
            });
            t.Start();
        }

        /// <value><c>OnStateChange</c> - Occurs when import state changes.</value>
        public event Action<ImportEventArgs> OnStateChange;

        public ImportResult Import(string filePath, ContentType type)
        {
            // Runs on the caller's thread. Unlike StartImport, argument and file-existence
            // exceptions propagate to the caller.
            return DoImport(filePath, type, false);
        }

        /// <summary>
        /// Virtual, like OpenRead and AskDuplicateImport, so a subclass can replace file-system
        /// access or the duplicate prompt.
        /// </summary>
        protected virtual bool FileExists(string filePath)
        {
            var f = new FileInfo(filePath);
            return f.Exists;
        }

        protected virtual Stream OpenRead(string path)
        {
            var f = new FileInfo(path);
            return f.OpenRead();
        }

        protected virtual DuplicateDetectedAction AskDuplicateImport(VersionInfo duplicate)
        {
            // Default answer when DuplicateAction is ASK: reuse the existing book without copying
            // the file again.
            return DuplicateDetectedAction.USE_EXISTING;
        }

        /// <summary>
        /// Finds the duplicate.
        /// </summary>
        /// <returns>The duplicate.</returns>
        /// <param name="title">Title.</param>
        /// <param name="author">Author.</param>
        protected VersionInfo FindDuplicate(string title, string author)
        {
            // Searches imported books containing the title. This only narrows the candidates; the
            // exact check follows below.
            var similarFiles = Ralmetra.Reader.Db.ItemSearch.FindBooks(new SearchArgument()
            {
                Pattern = title,
                Match = SearchMatch.Contains,
                OnlyImportedItems = true
            });
            if (similarFiles.Count > 0)
            {
                Log.Verbose(this, "found {0} similar books", similarFiles.Count);
                foreach (VersionInfo vi in similarFiles)
                {
                    // A duplicate needs an exact match on both name and author. The first such
                    // match in search order is returned.
                    if (vi.DocumentName == title && vi.DocumentAuthor == author)
                    {
                        return vi;
                    }
                }
            }
            // Null when no search hit matches both fields, including when the search finds
            // nothing.
            return null;
        }

        /// <summary>
        /// Runs the importer.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="type">Type of file name</param>
        /// <param name="isasync"><c>true</c> if called from a separate thread</param>
        /// <returns>The import result</returns>
        private ImportResult DoImport(string filePath, ContentType type, bool isasync)
        {
            Log.Verbose(this, "DoImport {0}", filePath);
            // The STARTED event resets lastArgs to args holding only the file path. A handler that
            // sets Cancel here stops the import before anything is written.
            if (!FireEvent(ImportState.STARTED, filePath))
            {
                return new ImportResult { EndStatus=ImportState.CANCELED };
            }
            // Validation runs after STARTED and outside the try below, so these exceptions do not
            // become a FAILED result. Import lets them propagate, and StartImport reports them
            // through its own catch.
            if (filePath == null || filePath.Length == 0)
            {
                throw new ArgumentNullException();
            }
            if (type == ContentType.Undefined)
            {
                throw new ArgumentException("type");
            }
            if (!FileExists(filePath))
            {
                throw new FileNotFoundException(filePath);
            }
            try
            {
                //parser metadanych
                var mr = MetadataRetrieverFactory.CreateMetadataRetriever(type, filePath);

                // DocumentInfo
                var d = DocObjectsFactory.CreateDocumentInfo(GetIdForImportedDoc());
                d.Category = CategoryInfo.Book;
                // Name and author feed the duplicate search below, so how they are derived decides
                // which books count as duplicates.
                d.Name = GetDocumentName(mr, filePath);
                d.Author = GetDocumentAuthor(mr, filePath);
                d.IsLocalOnly = true;

                // check if such content already exists
                VersionInfo vi = null;
                var updating = false;
                // Reset for every import because Rollback reads this field. A previous UPDATE
                // import would otherwise keep later rollbacks from deleting anything.
                updatingExisting = false;

                // ADD_NEW skips the search, so a new document is created even when an identical
                // one exists.
                if (DuplicateAction != DuplicateDetectedAction.ADD_NEW)
                {
                    vi = FindDuplicate(d.Name, d.Author);
                }

                if (vi != null)
                {
                    Log.Verbose(this, "document {0} is identical. Action={1}", vi.DocumentName, DuplicateAction);
                    var duplicateAction = DuplicateAction;

                    // Only ASK consults AskDuplicateImport, and its answer applies to this import
                    // alone. An answer of ADD_NEW or ASK matches no case below, and the import
                    // goes on to create a new document.
                    if (duplicateAction == DuplicateDetectedAction.ASK)
                    {
                        duplicateAction = this.AskDuplicateImport(vi);
                    }

                    switch (duplicateAction)
                    {
                        case DuplicateDetectedAction.FAIL:
                            // Only STARTED has fired so far, so the Rollback inside FireEvent sees
                            // a STARTED state and deletes nothing. The new DocumentInfo has not
                            // been saved yet.
                            FireEvent(ImportState.FAILED_ON_DUPLICATE, lastArgs);
                            return new ImportResult
                            {
                                EndStatus = ImportState.FAILED_ON_DUPLICATE
                            };

                        // Reuses the existing document and, further on, its version and content.
                        // Setting updatingExisting keeps Rollback from deleting them on failure.
                        case DuplicateDetectedAction.UPDATE:
                            updating = true;
                            updatingExisting = true;
                            d = vi.Document;
                            break;

                        case DuplicateDetectedAction.USE_EXISTING:
                            // lastArgs is still in STARTED state, so this rollback deletes
                            // nothing. Filling Version and Document next makes the
                            // SUCCESS_ON_DUPLICATE event and LastImportedIssue carry the existing
                            // book.
                            Rollback(lastArgs);
                            lastArgs.Version = vi;
                            lastArgs.Document = vi.Document;
                            FireEvent(ImportState.SUCCESS_ON_DUPLICATE, null);
                            return new ImportResult
                            {
                                Imported = vi, 
                                EndStatus = ImportState.SUCCESS_ON_DUPLICATE
                            };
                    }
                }

                /* continue; we first insert DocumentInfo to DB*/
                d.save();
                // The document is saved before this event. A failure after this point leaves
                // Document set in lastArgs, which Rollback then deletes.
                if (!FireEvent(ImportState.DOCUMENT_CREATED, d))
                {
                    return new ImportResult { EndStatus = ImportState.CANCELED };
                }

                /* version info */
                VersionInfo v = updating ? vi : DocObjectsFactory.CreateVersionInfo();
                v.ContentType = type;
                v.DocumentSize = FileWorker.GetFileLength(filePath);
                v.DownloadDate = DateTime.Now;
                v.PublishDate = DateTime.Now;
                // A new version starts at 1; an update bumps the existing number, so 3 becomes 4.
                v.Version = updating ? v.Version + 1 : 1;

                /* if we are not updating, do first-update operations (notice addVersion) */
                if (!updating)
                {
                    // The result of Docs.createDirectory is stored as the version's FileName and
                    // serves as the folder for both the book file and its cover.
                    v.FileName = Docs.createDirectory();
                    d.addVersion(v);
                    // Saved again so the document record includes the added version.
                    d.save();
                }
                // After this event lastArgs holds the version. A later failure therefore makes
                // Rollback delete the version and remove its directory instead of only the
                // document.
                if (!FireEvent(ImportState.VERSION_CREATED, v))
                {
                    return new ImportResult { EndStatus = ImportState.CANCELED };
                }

                // copy file
                string fileName = null;
                ContentInfo ctOrig = null;
                if (!updating) {
                    // A new import keeps the source file name and adds the type as an extension
                    // when it is missing. For Epub the extension is "epub", so "book" becomes
                    // "book.epub", while "Book.EPUB" is kept because the comparison is lowercased.
                    fileName = Path.GetFileName (filePath);
                    //czy plik ma rozszerzenie? jak nie to dodaj
                    var ext = type.ToString().ToLower();
                    if (!fileName.ToLower ().EndsWith (ext))
                        fileName = fileName + "." + ext;
                } else {
                    var tempList = vi.GetContent ();
                    // An update replaces the single stored file in place and reuses its name. Any
                    // other count aborts the import through the catch below.
                    if (tempList.Count != 1)
                        throw new InvalidOperationException ("expected only one file");
                    ctOrig = tempList [0];
                    fileName = ctOrig.Filename;
                    // The old content is passed to Docs.Delete before the new copy is written to
                    // the same path.
                    Docs.Delete (ctOrig);
                }

                var dest = Docs.GetContentAbsolutePath (v.FileName, fileName);

                /* first create & open the file, so that possible "no space left on device" error 
                 * occurs as early as possible */
                FileWorker.OpenWrite (dest).Dispose ();
                
                // Cached for OnBytesWritten, which computes the copy percentage from it.
                fileSize = (int) v.DocumentSize;
                using (var fileStream = OpenRead (filePath))
                {
                    // Passing this importer routes the copy's progress callbacks into
                    // OnWriteStarted and OnBytesWritten, which fire FILE_COPY_IN_PROGRESS events.
                    Docs.saveDocument (dest, fileStream, (uint) v.DocumentSize, this, false, true);
                }

                /* content info */
                var c = updating ? ctOrig : v.CreateContent();
                c.ContentType = type;
                c.DownloadedSize = (int) v.DocumentSize;
                c.Filename = fileName;
                using (var openFile = OpenRead(dest))
                {
                    // The hash is computed from the copy at dest, so it describes the stored file
                    // rather than the source.
                    c.MD5Hash = DownloadUtils.computeHash(openFile);
                }
                c.Size = c.DownloadedSize;
                c.save();
                if (!FireEvent(ImportState.CONTENT_CREATED, c))
                {
                    return new ImportResult
                    {
                        EndStatus=ImportState.CANCELED
                    };
                }

                // cover
                try
                {
                    // The cover is written as miniature.jpg in the version directory. Any failure
                    // here, including the NotSupportedException that CoverGeneratorFactory throws
                    // for types other than Epub, is logged and reported as COVER_CREATED with
                    // false, and the import still succeeds.
                    CoverGeneratorFactory.CreateCoverGenerator(type).SaveCover(dest, Docs.GetContentAbsolutePath(v.FileName, "miniature.jpg"));
                    if (!FireEvent(ImportState.COVER_CREATED, true))
                    {
                        return new ImportResult { EndStatus = ImportState.CANCELED };
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(this, "failed to generate cover for file {0} of type {1} : {2}", dest, type, e);
                    if (!FireEvent(ImportState.COVER_CREATED, false))
                    {
                        return new ImportResult { EndStatus = ImportState.CANCELED };
                    }
                }

                FireEvent(ImportState.SUCCESS, null);
                // The result carries the new or updated version.
                return new ImportResult
                {
                    EndStatus = ImportState.SUCCESS,
                    Imported = v
                };
            }
            catch (Exception e)
            {
                // The FAILED event rolls back using the previous event's arguments. The exception
                // is returned in ErrorReason instead of being rethrown.
                FireEvent(ImportState.FAILED, e);
                return new ImportResult
                {
                    EndStatus = ImportState.FAILED,
                    ErrorReason = e
                };
            }
        }

        private string GetDocumentName(IMetadataRetriever meta, string filePath) {
            // The title is taken first from the metadata, then from the fallback retriever, then
            // from the file name. A file without metadata goes straight to the file name.
            if (meta.HasMetadata) {
                if (!string.IsNullOrEmpty (meta.Title)) {
                    return meta.Title;
                }
                else if (fallbackTitleRetriever != null) {
                    string metaTitle = fallbackTitleRetriever.GetTitle (meta);
                    if (!string.IsNullOrEmpty (metaTitle)) {
                        return metaTitle;
                    }
                }
            }    
            return GetTitleLastResort (filePath);
        }

        /// <summary>
        /// Strips a trailing numeric suffix. "Dune-2.epub" gives "Dune-2"; its last '-' is at index
        /// 4 and "2" parses as an int, so "Dune" is returned. "Dune-part" and "-12" (dash at index
        /// 0) are returned unchanged.
        /// </summary>
        protected virtual string GetTitleLastResort (string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension (filePath);
            var lastIdx = fileName.LastIndexOf ('-');
            if (lastIdx <= 0) {
                return fileName;
            } else {
                var s = fileName.Substring (lastIdx+1, fileName.Length-lastIdx-1);
                int dummy = 0;
                if (int.TryParse (s, out dummy)) {
                    return fileName.Substring (0, lastIdx);
                } else {
                    return fileName;
                }
            }
        }
        
        /// <summary>
        /// Follows the same order as GetDocumentName, except that the last resort is the whole file
        /// path, not a name derived from it.
        /// </summary>
        private string GetDocumentAuthor(IMetadataRetriever meta, string filePath)
        {
            if (meta.HasMetadata) {
                if (!string.IsNullOrEmpty (meta.Author )) {
                    return meta.Author;
                }
                else if (fallbackTitleRetriever!= null) {
                    string metaAuthor = fallbackTitleRetriever.GetAuthor (meta);
                    if (!string.IsNullOrEmpty (metaAuthor)) {
                        return metaAuthor;
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Gets the identifier for imported document.
        /// </summary>
        /// <returns>The identifier.</returns>
        private long GetIdForImportedDoc()
        {
            // Seeded from the tick count cast to int. Ids fall between 20000000000 and
            // 20000999999, since Next(1000000) returns 0 to 999999.
            var r = new Random((int) DateTime.Now.Ticks);
            long currentId = 0;
            // Draws again until DocumentInfo.exists reports the id unused.
            do
            {
                currentId = r.Next(1000000) + MinImportedBookId;
            }
            while (DocumentInfo.exists(currentId));
            return currentId;
        }

        /// <summary>Current import state</summary>
        public ImportState CurrentState
        {
            get
            {
                lock (stateLock)
                {
                    return importState;
                }
            }
            // Not locked itself. Its one caller, FireStateChange, sets it while holding stateLock.
            private set
            {
                importState = value;
            }
        }

        /// <summary>
        /// Repeats the last event.
        /// </summary>
        public void RepeatLastEvent()
        {
            // Re-sends the stored lastArgs instance as it is, without cloning or stamping
            // UserState, and sets CurrentState to its state again.
            FireStateChange(lastArgs.State, lastArgs);
        }

        /// <summary>
        /// Last imported version
        /// </summary>
        public VersionInfo LastImportedIssue
        {
            get { return lastArgs.Version; }
        }

        /// <summary>
        /// Fires an event.
        /// </summary>
        /// <param name="state">new state</param>
        /// <param name="arg">specific data: file path if state is STARTED,
        /// Exception if state is FAILED, bool, DocumentInfo, VersionInfo, ContentInfo or int
        /// if state is respectively COVER_CREATED, DOCUMENT_CREATED, VERSION_CREATED,
        /// CONTENT_CREATED or FILE_COPY_IN_PROGRESS</param>
        private bool FireEvent(ImportState state, Object arg)
        {
            // CANCELED is never announced to handlers; asking for it just returns false.
            if (state == ImportState.CANCELED)
            {
                return false;
            }
            Log.Verbose(this, "Event {0}", state);
            // Each event gets its own copy, so args that handlers kept from earlier events do not
            // change. Clone does not copy Cancel, so every event starts with Cancel false.
            var e = lastArgs.Clone();
            switch (state)
            {
                case ImportState.CONTENT_CREATED:
                    e.Content = (ContentInfo) arg;
                    break;

                case ImportState.COVER_CREATED:
                    e.IsCoverGenerated = (bool)arg;
                    break;

                case ImportState.DOCUMENT_CREATED:
                    e.Document = (DocumentInfo) arg;
                    break;

                // FAILED and FAILED_ON_DUPLICATE roll back before e.State is set, so Rollback sees
                // the state of the previous event. After VERSION_CREATED, for instance, the
                // version and its directory are removed.
                case ImportState.FAILED:
                    e.Error = (Exception) arg;
                    Log.Error(e.Error, "import failed");
                    Rollback(e);
                    break;

                case ImportState.FAILED_ON_DUPLICATE:
                    Rollback(e);
                    break;

                case ImportState.FILE_COPY_IN_PROGRESS:
                    e.FileCopyProgress = (int) arg;
                    break;

                case ImportState.STARTED:
                    // STARTED discards all data left from any previous import.
                    e = new ImportEventArgs { FilePath = (string) arg };
                    break;

                case ImportState.VERSION_CREATED:
                    e.Version = (VersionInfo) arg;
                    break;
            }

            // lastArgs is replaced only after the handlers return, so it keeps whatever they
            // changed, including Cancel.
            e.UserState = this.userState;
            e.State = state;
            FireStateChange(state, e);
            lastArgs = e;

            // check return status
            if (e.Cancel)
            {
                Log.Warning(this, "import has been canceled in state={0}", state);
                // A Cancel set in these five states is logged and ignored, and true is returned.
                // In any other state, such as STARTED, Rollback runs and false is returned.
                switch (state)
                {
                    case ImportState.DOCUMENT_CREATED:
                    case ImportState.VERSION_CREATED:
                    case ImportState.CONTENT_CREATED:
                    case ImportState.COVER_CREATED:
                        return true;
                    case ImportState.FILE_COPY_IN_PROGRESS:
                        return true;
                }
                Rollback(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fires the state change.
        /// </summary>
        /// <param name="state">New state.</param>
        /// <param name="args">Event arguments.</param>
        private void FireStateChange(ImportState state, ImportEventArgs args)
        {
            // The delegate is copied first so that an unsubscribe on another thread between the
            // null check and the call cannot null it. Handlers then run inside stateLock.
            var stateChange = OnStateChange;
            lock(stateLock) {
                CurrentState = state;
                if (stateChange != null)
                {
                    stateChange(args);
                }
            }
        }

        /// <summary>
        /// Rollback of specified events.
        /// </summary>
        /// <param name="args">Data recieved from last event.</param>
        private void Rollback(ImportEventArgs args)
        {
            if (args.State == ImportState.CANCELED)
            {
                /* a cancel request asks to stop the import, not to undo it */
                return;
            }
            Log.Verbose(this, "Rollback");

            try
            {
                // Nothing is saved before DOCUMENT_CREATED. This is also the case on the duplicate
                // paths, which roll back in STARTED state.
                if (args.State == ImportState.STARTED)
                {
                    Log.Verbose(this, "nothing to rollback");
                    return;
                }
                if (updatingExisting)
                {
                    Log.Verbose(this, "existing document kept");
                    return;
                }
                // Version is checked first. Once a version exists, deleting it and removing its
                // directory is the whole cleanup, and the document record is not deleted.
                if (args.Version != null)
                {
                    Log.Verbose(this, "deleteing versioninfo");
                    VersionInfo.delete(args.Version);
                    Docs.remove(args.Version.FileName);
                }
                else if (args.Document != null)
                {
                    Log.Verbose(this, "deleteing DocumentInfo");
                    // Reached when a document but no version has been recorded, so only the
                    // document record is deleted.
                    DocumentInfo.delete(args.Document.Id);
                }
            }
            catch (Exception e)
            {
                // Rollback failures are logged and not rethrown, so the failing import still
                // reports its own result.
                Log.Warning(this, "failed to rollback import of file {0}: {1}", string.IsNullOrEmpty(args.FilePath) ? "NULL" : args.FilePath, args.FilePath, e);
            }
        }

        #region StreamSaveProgress B.IFace

        /// <value><c>OnWriteStarted(int currLen)</c> - implementation of StreamSaveProgress interface, called when writing started.</value>
        public override bool OnWriteStarted(int currLen)
        {
            // Resets the running byte count for each copy so that percentages start from zero.
            totalWritten = 0;
            return false;
        }

        /// <value><c>OnBytesWritten(int count)</c> - implementation of StreamSaveProgress interface, called when portion of file has been written.</value>
        public override bool OnBytesWritten(int count)
        {
            totalWritten += count;
            // Percent of the source length copied, computed in float: 500000 of 2000000 bytes
            // gives 25. The FireEvent result, and with it any Cancel set by a handler, is ignored
            // here.
            var percentRead = (int)(100.0f * totalWritten / fileSize);
            FireEvent(ImportState.FILE_COPY_IN_PROGRESS, percentRead);

            return false;
        }

        /// <value><c>OnWriteFailure(Exception reason)</c> - implementation of StreamSaveProgress interface, called when writing is unable to continue (i.e. no space left.)</value>
        public override void OnWriteFailure(Exception reason)
        {
        }

        /// <value><c>OnWriteEnded()</c> - implementation of StreamSaveProgress interface, called when writing has been completed.</value>
        public override void OnWriteEnded()
        {
        }

        /// <value><c>OnSaveCommited()</c> - implementation of StreamSaveProgress interface, called, after procedure flushed writes to persistent storage.</value>
        public override void OnSaveCommited()
        {
        }

        #endregion
    }

    /// <summary>
    /// Factory which creates importer.
    /// </summary>
    public static class ImporterFactory
    {
        /// <summary>
        /// Creates an instance of importer.
        /// </summary>
        /// <returns>The instance .</returns>
        public static IImporter CreateImporter()
        {
            // Uses the parameterless constructor, so DuplicateAction is ASK and there is no
            // fallback title retriever.
            return new Importer();
        }
    }
}
