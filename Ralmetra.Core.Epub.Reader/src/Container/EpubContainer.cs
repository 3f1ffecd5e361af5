using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daltevan.Storage;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Loads an e-book archive and builds the ordered chapter list from the spine and the NCX; a
    /// failure anywhere in construction surfaces as InvalidEpubException.
    /// </summary>
    public class EpubContainer : IEpubContainer, IDisposable
    {
        /// <summary>
        /// Fallback directories tried by GetChapterByHref after the package's own content
        /// directory.
        /// </summary>
        private static readonly List<String> CommonContentDirs = new List<String>() { OpsDirName, OebpsDirName };
        /// <summary>
        /// Static, so one lock is shared by every container instance.
        /// </summary>
        private static readonly object _getContentLock = new object();

        public IBookData Issue { get; protected set; }

        private const String OpsDirName = "OPS";
        private const String OebpsDirName = "OEBPS";

        protected IStorageProvider ZipFs { get; set; }

        private readonly List<String> _contentDirs = new List<String>();

        private TocItem[] _ncx;
        private ContentItem[] _spine;
        private List<Chapter> _chapters = new List<Chapter>();

        private IChapterHtmlWrapper _htmlProcessor;

        public EpubContainer(IBookData issue)
            : this(issue, PageEstimation.Consts)
        {
            // empty
        }

        protected EpubContainer()
        {
            // not initializing anything here, done for testing
        }

        public EpubContainer(IBookData issue, PageEstimation estimation)
        {
            // Checked before the try, so a null argument is thrown as ArgumentNullException and
            // not wrapped as InvalidEpubException.
            if (issue == null) throw new ArgumentNullException("issue");
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                ZipFs = issue.OpenZip();
                sw.Reset();
                sw.Start();
                LoadContainer(estimation);
                // Issue is set only after loading succeeds, so a failed load never leaves a
                // half-initialised book reference.
                Issue = issue;
                sw.Stop();
            }
            catch (Exception lexp)
            {
                ZipFs?.Dispose();
                ZipFs = null;
                throw new InvalidEpubException(lexp);
            }
        }

        #region Properties

        public EpubStructure Structure { get; private set; }

        public List<string> OpfLanguages { get; protected set; }

        public IPageCountEstimator Estimator { get; private set; }

        public void SetHtmlProcessor(IChapterHtmlWrapper processor)
        {
            // Chapters created before this call still hold the earlier processor, so every
            // existing chapter is updated as well.
            _htmlProcessor = processor ?? throw new ArgumentNullException("processor");
            foreach (Chapter chapter in _chapters)
            {
                chapter.Processor = _htmlProcessor;
            }

            if (Estimator != null)
            {
                // The estimator is reset on every configuration change; calling this method twice
                // subscribes Reset twice.
                processor.OnConfigurationChanged += Estimator.Reset;
            }
        }

        public ICoverFinder CreateCoverRetriever()
        {
            // Returns null once the container is disposed, because Dispose clears both Structure
            // and ZipFs.
            if (Structure == null || ZipFs == null) return null;
            return new ZipCoverFinder(Structure.GetSpine(), Structure.GetManifest(), Structure.Cover, ZipFs);
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Gets the Ncx items.
        /// </summary>
        public TocItem[] RawNcx
        {
            get { return _ncx; }
        }

        public IChapter[] GetToc()
        {
            return _chapters.Cast<IChapter>().ToArray();
        }

        public string GetTocFilePath()
        {
            return Structure?.Toc.ArchivePath;
        }

        /// <summary>
        /// Gets the path of the OPF file in zip archive
        /// </summary>
        /// <returns>Path relative to the root of zip, with forward slash used as the separator</returns>
        public string GetOpfFilePath()
        {
            return Structure?.OpfPath;
        }

        /// <summary>
        /// Gets the chapter related to spine item of given index,
        /// or the chapter of index 0, if the provided index is
        /// out of bounds.
        /// </summary>
        /// <param name="idx">Index of spine item</param>
        /// <returns>Chapter for given spine item</returns>
        public IChapter GetChapterForSpineIdx(int idx)
        {
            ContentItem item;
            // An out-of-range index falls back to spine item 0; an empty spine throws.
            if (idx >= 0 && idx < _spine.Length)
            {
                item = _spine[idx];
            }
            else
            {
                item = _spine[0];
            }
            foreach (Chapter chapter in _chapters)
            {
                if (chapter.ZipPath == item.ArchivePath)
                {
                    return chapter;
                }
            }
            // A spine item that has no matching chapter resolves to the first chapter.
            return _chapters[0];
        }

        protected virtual EpubStructure LoadEpub(IStorageContainer zipFs, Action<string> onWarning)
        {
            // Structure is still null while LoadContainer is running, so InitContentDirs adds only
            // the common directories here.
            var storage = new EpubStructure(zipFs, onWarning, false);
            InitContentDirs();
            ParseOpfLanguages();
            return storage;
        }

        private void InitContentDirs()
        {
            _contentDirs.Clear();
            if (Structure != null) _contentDirs.Add(Structure.OpdsDir);
            _contentDirs.AddRange(CommonContentDirs);
        }

        protected virtual void ParseOpfLanguages()
        {
            // nothing
        }

        protected void LoadContainer(PageEstimation estimation)
        {
            // Also guards a load attempted after Dispose.
            if (ZipFs == null)
                throw new ObjectDisposedException("EpubContainer");

            EpubStructure epubStructure = LoadEpub(ZipFs, epubStructure_OnParserWarning);
            
            _spine = epubStructure.GetSpine();
            _ncx = epubStructure.GetNcx();

            // Keyed by spine item so each NCX entry can find the chapter generated for its target
            // file.
            var spineToChapter = new Dictionary<ContentItem, Chapter>(_spine.Length);
            var tempChapters = new List<Chapter>(_spine.Length);
            
            // Create chapter for each spine item. Spine contains the actual order of items.
            for (int i = 0; i < _spine.Length; i++)
            {
                var chapter = new Chapter(this, _spine[i], _htmlProcessor) { SpineIndex = i };
                tempChapters.Add(chapter);
                spineToChapter[_spine[i]] = chapter;
            }

            // Counts NCX entries per target file; a count of 1 means a single anchored entry fully
            // replaces that file's generic chapter.
            var tocItemsInZipCount = new Dictionary<ContentItem, int>(_ncx.Length);

            // Count NCX items, calculate, how many of them point to the same spine locations
            foreach (TocItem tocItem in _ncx)
            {
                int cnt = 0;
                if (tocItemsInZipCount.ContainsKey(tocItem.Content))
                {
                    cnt = tocItemsInZipCount[tocItem.Content];
                }
                tocItemsInZipCount[tocItem.Content] = cnt + 1;
            }

            // we go through the chapters created from this source, processing each Title
            // we also create new chapters for each if there are more Titles coming from it
            int tempChapterIdx = 0;
            var ncxToChapter = new Dictionary<TocItem, Chapter>(_ncx.Length);

            // tempChapterIdx points at the next generic spine chapter not yet emitted; every
            // generic chapter before it is either added or replaced.
            _chapters = new List<Chapter>(Math.Max(_ncx.Length, tempChapters.Count));
            var addedIndexes = new Dictionary<int, int>(_spine.Length);

            // ordering is needed, as NetBook's NCX is not ordered correctly (
            _ncx = _ncx.OrderBy(n => spineToChapter[n.Content].SpineIndex).ToArray();
            foreach (TocItem nci in _ncx)
            {
                // Find the generated spine chapter
                ContentItem ci = nci.Content;
                // Generic chapters up to this entry's spine index are emitted first, so output
                // stays in spine order.
                Chapter chapter = spineToChapter[ci];

                // if the currentTempGenericChapter is behind this position, we add missing chapters
                // behind him, that are generic for the whole content
                for (; chapter.SpineIndex > tempChapterIdx; tempChapterIdx++)
                {   // we don't count anymore the NCX items pointers into this spine
                    _chapters.Add(tempChapters[tempChapterIdx]);
                }

                // if this is an anchored link, we need the new chapter, else, we just update the existing one
                if (!String.IsNullOrEmpty(nci.Anchor))
                {
                    // An anchored entry always gets its own chapter, because it starts partway
                    // through the file.
                    chapter = new Chapter(this, ci, _htmlProcessor) { SpineIndex = chapter.SpineIndex };
                    // if current is generic and it was the only one required for this spine index,
                    // move to (skip) next generic chapter
                    if (tocItemsInZipCount[nci.Content] == 1)
                    {
                        tempChapterIdx++;
                    }
                }
                else if (addedIndexes.ContainsKey(chapter.SpineIndex))
                {
                    // There are several items with the same position, but no anchor in NCX
                    chapter = new Chapter(this, ci, _htmlProcessor) { SpineIndex = chapter.SpineIndex };
                }
                else
                {
                    // there was no anchor, and it wasn't attached to spine position yet,
                    // so we update temp generic chapter
                    tempChapterIdx++;
                }
                // Marks this spine index as claimed, so a later anchorless entry for the same file
                // gets a separate chapter.
                addedIndexes[chapter.SpineIndex] = 1;
                chapter.NcxItem = nci;
                _chapters.Add(chapter);
                ncxToChapter[nci] = chapter;
            }

            // Adding remainings Temp chapters
            tempChapters.RemoveRange(0, Math.Min(tempChapterIdx, tempChapters.Count));
            _chapters.AddRange(tempChapters);
            // Orders by spine index, then by play order within a file.
            _chapters.Sort(ChaptersSort);

            // page completion to parent if they have the same source
            var toRemoveIdx = new List<int>();
            for (int i = 0; i < _chapters.Count - 1; i++)
            {
                var curr = _chapters[i];
                var next = _chapters[i + 1];
                // Only neighbours that share a file and where the second entry has no anchor are
                // considered for joining.
                if (curr.ZipPath != next.ZipPath || !String.IsNullOrEmpty(next.Anchor))
                {
                    continue; // source doesn't match or next is anchor
                }
                var currNcx = curr.NcxItem;
                var nextNcx = next.NcxItem;

                // nodesParents are null for "virtual" chapters (they has no corresponding position in NCX)
                if (currNcx?.Parent == null || nextNcx?.Parent == null ||
                    !currNcx.Parent.Equals(nextNcx) && !nextNcx.Parent.Equals(currNcx))
                {
                    // if the next is not direct child of current, we shouldn't join them
                    toRemoveIdx.Add(i + 1);
                    continue;
                }
                // Whichever entry is the NCX parent becomes the parent chapter, whatever their
                // order in the list.
                var parent = (currNcx?.Parent != null && nextNcx?.Parent != null && currNcx.Parent.Equals(nextNcx) ? next : curr);
                var child = (currNcx?.Parent != null && nextNcx?.Parent != null && currNcx.Parent.Equals(nextNcx) ? curr : next);
                // next is direct child of the previous chapter, need to page between them
                parent.AddChild(child);
                child.UpdateParent(parent);
            }

            // remove joined temp Chapters from list and the search
            for (int i = toRemoveIdx.Count - 1; i >= 0; i--)
            {
                _chapters.RemoveAt(toRemoveIdx[i]);
            }

            // Page chapters that points to the same spine position
            Chapter firstOfSameSource = null;
            for (int i = 0; i < _chapters.Count; i++)
            {
                var chapter = _chapters[i];
                if (i > 0)
                {
                    var prevChapter = _chapters[i - 1];
                    // the source must be the same, and empty anchor are not later chapters
                    if (prevChapter.ZipPath != chapter.ZipPath)
                    {
                        // Byte offsets accumulate across files: a previous chapter at offset 1000
                        // with size 500 puts this one at 1500.
                        chapter.ByteOffset = prevChapter.ByteOffset + prevChapter.Size;
                        firstOfSameSource = chapter;
                    }
                    else if (!String.IsNullOrEmpty(chapter.Anchor) && chapter.Parent == null)
                    {
                        // Anchored chapters in the same file share that file's starting offset.
                        chapter.ByteOffset = prevChapter.ByteOffset;
                        // the root is generic, and the other items link to a spine location
                        // but not to an anchor inside this spine item
                        // we make them children of this chapter
                        if (firstOfSameSource != null)
                        {   // this is sure, as previous chapter has the same source as this
                            firstOfSameSource.AddChild(chapter);
                            chapter.UpdateParent(firstOfSameSource);
                        }
                        chapter.IsAnchorChild = true;
                    }
                    chapter.PrevChapter = prevChapter;
                }
                else
                {
                    firstOfSameSource = chapter;
                }
                if (i < _chapters.Count - 1)
                {
                    _chapters[i].NextChapter = _chapters[i + 1];
                }
                // addition guide entries might not have a Ncx reference.
                // the ones that have a title will be skipped from the TOC, so we assign the Ncx items
                // here to all unassigned chapters
                if (_chapters[i].NcxItem == null)
                {
                    //the title is not present in ncx, treat it like this is not relevant to toc (because it's not)
                    _chapters[i].IsInToc = false;

                    // A chapter not in the NCX takes its title from a guide entry when one exists.
                    GuideItem guic = epubStructure.FindContentGuide(_chapters[i].SpineItem);
                    if (guic != null)
                        _chapters[i].ArtificialTitle = guic.Title;

                    if (i == 0)
                    {
                        // sets NcxItems in Cover
                        if (_ncx.Length > 0)
                        {
                            // The first chapter borrows the first NCX entry and later ones borrow
                            // the previous chapter's entry, so any later chapter can be mapped to
                            // a TOC position.
                            _chapters[i].NcxItem = _ncx[0];
                        }
                    }
                    else
                    {
                        _chapters[i].NcxItem = _chapters[i - 1].NcxItem;
                    }
                }
            }
            // Sorted again because the list order may have changed since the first sort.
            _chapters.Sort(ChaptersSort);

            // all the chapters are generated, now we need to assign parent-child relationships
            foreach (KeyValuePair<TocItem, Chapter> pair in ncxToChapter)
            {
                TocItem nci = pair.Key;
                if (nci.Parent != null)
                {
                    Chapter chapter = pair.Value;
                    if (chapter.Parent == null)
                    {
                        // The NCX parent always has a chapter, because every NCX entry is recorded
                        // in ncxToChapter.
                        var parentChapter = ncxToChapter[nci.Parent];
                        parentChapter.AddChild(chapter);
                        chapter.UpdateParent(parentChapter);
                        chapter.IsAnchorChild = !chapter.Equals(parentChapter) && (chapter.ZipPath == parentChapter.ZipPath);
                    }
                }
            }

            // Create estimation
            switch (estimation)
            {
                case PageEstimation.Consts:
                    Estimator = new ConstBookLengthPageEstimator(_chapters.Cast<IChapter>().ToArray());
                    break;
                case PageEstimation.Dynamic:
                    Estimator = new DefaultPageCountEstimator(_chapters.ToArray());
                    break;
                default:
                    throw new ArgumentException("unsupported estimation: " + estimation.ToString());
            }

            // Assigned last, so Structure remains null until the chapter list and the estimator
            // are complete.
            Structure = epubStructure;
            InitContentDirs();
        }

        /// <summary>
        /// The spine index is the primary key; play order breaks ties within one file.
        /// </summary>
        private static int ChaptersSort(Chapter one, Chapter two)
        {
            if (one.SpineIndex == two.SpineIndex)
            {
                return one.PlayOrder.CompareTo(two.PlayOrder);
            }
            return one.SpineIndex.CompareTo(two.SpineIndex);
        }

        /// <summary>
        /// Gets the item of the container, related to another one, through a relative path.
        /// </summary>
        /// <param name="chapter">The source chapter</param>
        /// <param name="relPath">The relative path to the destination resource</param>
        /// <returns>
        /// The item having the specified relative relation.
        /// Note that if the returned object must have NULL content, either
        /// the relPath is wrong, or it is an "anchor" relation (e.g. empty string)
        /// </returns>
        public ContentItem GetItemByRelativePath(IChapter chapter, string relPath)
        {
            if (chapter == null) throw new ArgumentNullException("chapter");

            // The query string and the fragment are stripped after decoding, so only the file part
            // is resolved.
            relPath = UrlUtils.DecodeUrl(relPath);
            int tagInfo = relPath.IndexOf("?", StringComparison.Ordinal);
            if (tagInfo != -1)
                relPath = relPath.Substring(0, tagInfo);

            tagInfo = relPath.IndexOf("#", StringComparison.Ordinal);
            if (tagInfo != -1)
                relPath = relPath.Substring(0, tagInfo);

            String absPath = GetAbsolutePath(chapter, relPath);
            // Returns null when the container is not loaded or the file is missing from the
            // archive.
            if (Structure == null || absPath == null) return null;
            return Structure.FindByArchivePath(absPath);
        }

        /// <summary>
        /// Gets the chapter with given path in the zip.
        /// </summary>
        /// <param name="path">Path in zip</param>
        /// <returns>The chapter with related item, or null if failed to found related chapter</returns>
        public IChapter GetChapterByZipPath(String path)
        {
            foreach (Chapter chapter in _chapters)
            {
                // The match is an exact, case-sensitive comparison with the archive path.
                if (chapter.ZipPath.Equals(path)) return chapter;
            }
            return null;
        }

        /// <summary>
        /// Resolves a relative (to the input chapter) path to a chapter.
        /// </summary>
        /// <param name="chapter">The chapter acting from reference</param>
        /// <param name="relPath">A path relative to the chapter.</param>
        /// <returns>
        /// The chapter pointed by the relative path, or null if failed to
        /// resolve path. Note that if an invalid anchor is given, 
        /// the start of the chapter is returned. On the other hand if
        /// the related item of the chapter is not NULL (given some invalid relPath)
        /// the returned chapter might be NULL.
        /// </returns>
        public IChapter GetChapterByRelativePath(IChapter chapter, String relPath)
        {
            if (chapter == null) throw new ArgumentNullException("chapter");
            int anchorIdx = relPath.IndexOf("#", StringComparison.Ordinal);
            if (anchorIdx != -1)
                relPath = relPath.Substring(0, anchorIdx);
            String absPath = GetAbsolutePath(chapter, relPath);
            if (absPath == null) return null;
            return GetChapterByZipPath(absPath);
        }

        public int GetPercentForPosition(IChapter chapter, int offsetInChapter)
        {
            if (chapter == null) throw new ArgumentNullException("chapter");
            return Estimator?.GetPercentForPosition(chapter, offsetInChapter) ?? 0;
        }

        private String GetAbsolutePath(IChapter chapter, String relPath)
        {
            String curDir = Path.GetDirectoryName(chapter.ZipPath);
            // Each loop pass removes one leading dot segment and its slashes, so "../../a" climbs
            // two directories.
            while (relPath.StartsWith("."))
            {
                if (relPath.StartsWith(".."))
                {
                    if (!String.IsNullOrEmpty(curDir))
                    {
                        curDir = Path.GetDirectoryName(curDir);
                    }
                    else
                    {
                        // Going above the archive root throws instead of returning null.
                        throw new InvalidOperationException("cannot go up");
                    }
                }
                relPath = relPath.Substring(relPath.StartsWith("..") ? 2 : 1).TrimStart('/', '\\');
            }
            // Files at the archive root have an empty directory and resolve against the root.
            if (String.IsNullOrWhiteSpace(curDir)) curDir = String.Empty;
            
            // Archive paths use forward slashes, whatever separator Path.Combine uses on the
            // platform.
            curDir = Path.Combine(curDir, relPath).Replace('\\', '/');
            return ZipFs != null && ZipFs.FileExists(curDir) ? curDir : null;
        }

        /// <summary>
        /// Gets the path of the OPS directory
        /// </summary>
        public string OPSDir
        {
            get
            {
                return Structure?.OpdsDir;
            }
        }

        /// <summary>
        /// Searches contents of the ePub file for the file with given href attribute.
        /// </summary>
        /// <param name="href">The searched file's href attribute. If there are several
        /// items with such href, the first found is returned.</param>
        /// <returns>First content item with the href property, or null if no such item
        /// is found in the content.</returns>
        public IChapter GetChapterByHref(String href)
        {
            if (href == null) throw new ArgumentNullException("href");

            // Tries the package directory first, then OPS, then OEBPS, and returns the first
            // match.
            return _contentDirs.Select(dirName => GetChapterByZipPath(dirName + "/" + href)).FirstOrDefault(chapter => chapter != null);
        }

        /// <summary>
        /// Gets the content item with given path
        /// </summary>
        /// <param name="zipPath">Path of content item</param>
        /// <returns>The content item, or null, if not found</returns>
        public ContentItem GetContentItem(String zipPath)
        {
            if (String.IsNullOrEmpty(zipPath)) return null;
            return Structure?.FindByArchivePath(zipPath);
        }

        /// <summary>
        /// Gets the content of the file in the EPUB.
        /// </summary>
        /// <param name="zipPath">The path of the item to be retrieved
        /// as it is stored in the ZIP</param>
        /// <returns>The file's content</returns>
        /// <exception cref="EntryNotFoundException">when the path was not found in the EPUB's zip</exception>
        public byte[] GetContent(String zipPath)
        {
            if (ZipFs == null)
                throw new ObjectDisposedException("EpubContainer");

            IStorageFile entry;
            // Only the entry lookup is serialised; reading the stream that follows is not locked.
            lock (_getContentLock)
            {
                entry = ZipFs.GetFile(zipPath);
            }

            if (entry == null)
                throw new EntryNotFoundException(zipPath);

            using (Stream data = entry.OpenRead())
            using (MemoryStream output = new MemoryStream((Int32)entry.Size))
            {
                data.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Gets the content length of the file in the EPUB.
        /// </summary>
        /// <param name="zipPath">The path of the item to be retrieved
        /// as it is stored in the ZIP</param>
        /// <returns>The file's content length</returns>
        /// <exception cref="EntryNotFoundException">when the path was not found in the EPUB's zip</exception>
        public long GetContentLength(String zipPath)
        {
            if (ZipFs == null)
                throw new ObjectDisposedException("EpubContainer");

            IStorageFile entry;
            lock (_getContentLock)
            {
                entry = ZipFs.GetFile(zipPath);
            }

            if (entry == null)
                throw new EntryNotFoundException(zipPath);

            return entry.Size;
        }

        public Stream GetContentStream(String zipPath)
        {
            if (ZipFs == null)
                throw new ObjectDisposedException("EpubContainer");

            // The caller owns the returned stream and must dispose it.
            IStorageFile entry = ZipFs.GetFile(zipPath);
            if (entry == null)
                throw new EntryNotFoundException(zipPath);

            return entry.OpenRead();
        }

        internal String GetUtf8StringContent(String zipPath)
        {
            byte[] bytes = GetContent(zipPath);
            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        #endregion Public functions

        private void epubStructure_OnParserWarning(string warning)
        {
        }

        /// <summary>
        /// Disposes everything and clears the references, so a later content call throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            ZipFs?.Dispose();
            ZipFs = null;
            _htmlProcessor?.Dispose();
            _htmlProcessor = null;
            Estimator?.Dispose();
            Estimator = null;
            Structure?.Dispose();
            Structure = null;
        }
    }
}
