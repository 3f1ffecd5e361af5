/*
 * Opens a book's zip archive, parses its package structure and builds the reader's ordered chapter
 * list by merging spine entries with table-of-contents entries. It then links the chapters into
 * prev/next chains and a toc tree, and creates a page-count estimator over them. After
 * construction the container resolves relative links and serves entry bytes and streams from the
 * zip. SetHtmlProcessor must follow construction, and Dispose releases the zip, processor,
 * estimator and structure, after which the guarded lookups throw ObjectDisposedException.
 */
using Ralmetra.Core.Epub.Reader.Epub;
namespace Ralmetra.Core.Epub.Reader.Container {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using Ionic.Zip;
	using System.IO;
	using System.Linq;
	using System.Diagnostics;
	using System.Text;
	using Ralmetra.Core.Epub.Reader.PageEstimator;

	public class EpubContainer : IDisposable {
		public IBookData Issue { get; protected set; }
		protected ZipFile zip;
		private IChapterHtmlWrapper htmlProcessor;
		private IPageCountEstimator pageEstimator;
		private EpubStructure epubStructure;
		private List<Chapter> chapters = new List<Chapter>();
		private TocItem[] ncx;
		private ContentItem[] spine;
		/// <summary>
		/// Volatile because LoadContainer and the lookups test it while Dispose may set it from
		/// another thread.
		/// </summary>
		private volatile bool isDisposed;

		public EpubContainer(IBookData issue)
			: this(issue, PageEstimation.Consts) {
		}

		public IPageCountEstimator Estimator {
			get { return pageEstimator; }
		}
		/// <summary>
		/// Static, so zip reads through GetContent and GetContentLength are serialized across every
		/// container instance.
		/// </summary>
		private static object _getContentLock = new object();

		protected EpubContainer() { }

		/// <summary>
		/// Any failure while opening or loading, including an unsupported estimation value, is
		/// rethrown as InvalidEpubException with the original exception as its inner exception.
		/// Issue is assigned only after LoadContainer returns.
		/// </summary>
		public EpubContainer(IBookData issue, PageEstimation estimation) {
			if(issue == null) {
				throw new ArgumentNullException("issue");
			}
			try {
				var sw = new Stopwatch();
				sw.Start();
				this.zip = issue.OpenZip();
				sw.Reset();
				sw.Start();
				LoadContainer(estimation);
				Issue = issue;
				sw.Stop();
			}
			catch(Exception e) {
				throw new InvalidEpubException(e);
			}
		}

		/// <summary>
		/// Replaces the processor on every chapter in the list, including chapters created by
		/// LoadContainer before any processor was set. It also subscribes pageEstimator.Reset to
		/// configuration changes, so the estimator must exist when this runs.
		/// </summary>
		public void SetHtmlProcessor(IChapterHtmlWrapper processor) {
			htmlProcessor = processor;
			foreach(var c in chapters) {
				c.Processor = htmlProcessor;
			}
			htmlProcessor.OnConfigurationChanged += pageEstimator.Reset;
		}

		public CoverFinder CreateCoverRetriever() {
			return new CoverFinder(epubStructure, zip);
		}

		public Chapter[] GetToc() {
			return chapters.ToArray();
		}

		/// <summary>
		/// An index outside the spine falls back to the first spine item. The result is the first
		/// chapter in list order with that item's zip path, which may be a toc chapter, and
		/// chapters[0] when none matches.
		/// </summary>
		public Chapter GetChapterForSpineIdx(int idx) {
			ContentItem item = null;
			if(idx >= 0 && idx < spine.Length) {
				item = spine[idx];
			}
			else {
				item = spine[0];
			}
			foreach(var c in chapters) {
				if(c.ZipPath == item.ZipPath) {
					return c;
				}
			}
			return chapters[0];
		}

		protected virtual EpubStructure LoadEpub(ZipFile zip, Action<string> onWarning) {
			return new EpubStructure(zip, onWarning, false);
		}

		/// <summary>
		/// Builds the chapter list in four passes: merge spine and toc, join same-file neighbours,
		/// link chapters and set their offsets, then build the toc tree. The parsed structure is
		/// stored in the field only at the end.
		/// </summary>
		protected void LoadContainer(PageEstimation estimation) {
			var epubStructure = LoadEpub(zip, epubStructure_OnParserWarning);
			spine = epubStructure.GetSpine();
			ncx = epubStructure.GetNcx();

			// Pass one creates one Chapter per spine item, numbered by its spine position, and a
			// lookup from content item to that chapter.
			var spineToChapter = new Dictionary<ContentItem, Chapter>(spine.Length);
			var spineChapters = new List<Chapter>(spine.Length);
			for(int idx = 0; idx < spine.Length; ++idx) {
				var pageCounter = new Chapter(this, spine[idx], htmlProcessor) {SpineIndex = idx};
				spineChapters.Add(pageCounter);
				spineToChapter[spine[idx]] = pageCounter;
			}

			// Counts the toc entries for each content item. A file referenced by entries #a and #b
			// gets 2, which decides below whether an anchored entry consumes the file's plain
			// spine chapter.
			var tocRefs = new Dictionary<ContentItem, int>(ncx.Length);
			foreach(var item in ncx) {
				int cnt = 0;
				if(tocRefs.ContainsKey(item.Content)) {
					cnt = tocRefs[item.Content];
				}
				tocRefs[item.Content] = cnt + 1;
			}
			int spinePos = 0;
			var tocCharters = new Dictionary<TocItem, Chapter>(ncx.Length);
			chapters = new List<Chapter>(Math.Max(ncx.Length, spineChapters.Count));
			var countedSections = new Dictionary<int, int>(spine.Length);
			// Sorts toc entries by NCX file order and breaks ties by spine position;
			// spineToChapter throws here if an entry points to content outside the spine.
			ncx = ncx.OrderBy(item => item.NcxFileOrder)
				.ThenBy(n => spineToChapter[n.Content].SpineIndex).ToArray();
			for(int tocIdx = 0; tocIdx < ncx.Length; ++tocIdx) {
				var content = ncx[tocIdx].Content;
				var hc = spineToChapter[content];
				// Adds, in spine order, the spine chapters that lie before this entry's file and
				// that no toc entry has claimed; spinePos marks the first unconsumed spine
				// chapter.
				for(; hc.SpineIndex > spinePos; ++spinePos) {
					chapters.Add(spineChapters[spinePos]);
				}
				if(!string.IsNullOrEmpty(ncx[tocIdx].Anchor)) { //toc item has anchor
					// An anchored entry gets its own Chapter for the same file. The plain spine
					// chapter is consumed only when this entry is the file's sole toc entry;
					// otherwise it is added later by the catch-up loop or the append below.
					hc = new Chapter(this, content, htmlProcessor) {SpineIndex = hc.SpineIndex};
					if(tocRefs[ncx[tocIdx].Content] == 1) {
						++spinePos;
					}
				}
				else if(countedSections.ContainsKey(hc.SpineIndex)) {
					// A second anchorless entry for a file that is already claimed also gets a new
					// Chapter, so each toc entry maps to its own object.
					hc = new Chapter(this, content, htmlProcessor) {SpineIndex = hc.SpineIndex};
				}
				else {
					// The first anchorless entry for a file takes over the spine chapter itself
					// and consumes it.
					++spinePos;
				}
				countedSections[hc.SpineIndex] = 1;
				hc.NcxItem = ncx[tocIdx];
				chapters.Add(hc);
				tocCharters[ncx[tocIdx]] = hc;
			}
			// Drops the spine chapters before spinePos, which were already added or replaced by
			// toc chapters.
			spineChapters.RemoveRange(0, Math.Min(spinePos, spineChapters.Count));
			chapters.AddRange(spineChapters);
			//1.2) adding remaining sections to the end
			chapters.Sort(ChaptersSort); //sort tocs and content sections

			//2.1) join anchor only toc items to below sections
			var toRemove = new List<int>();
			// Checks each neighbour pair in the sorted list. Only a next chapter without an anchor
			// that shares the file of the one before it is considered.
			for(int idx = 0; idx < chapters.Count - 1; ++idx) {
				var ord = chapters[idx];
				var next = chapters[idx + 1];
				if(ord.ZipPath == next.ZipPath && string.IsNullOrEmpty(next.Anchor)) {
					var ordNcx = ord.NcxItem;
					var nextNcx = next.NcxItem;
					// The anchorless neighbour is dropped when either chapter lacks a toc entry,
					// or when neither entry is the other's parent. && binds tighter than ||, so
					// the last two tests form a single clause.
					if(ordNcx == null || nextNcx == null || ordNcx.Parent != nextNcx && nextNcx.Parent != ordNcx) {
						//2.2) mark anchor only secitions which are not in toc to remove					
						toRemove.Add(idx + 1);
					}
					else {
						//2.3) mark anchor only secitons in toc as childs for given section
						var par = ordNcx.Parent == nextNcx ? next : ord;
						var chl = ordNcx.Parent == nextNcx ? ord : next;
						par.AddChild(chl);
						chl.Parent = par;
					}
				}
			}
			// Removal runs from the highest index down, so the lower indices still waiting in
			// toRemove stay valid.
			for(var i = toRemove.Count - 1; i >= 0; --i) {
				chapters.RemoveAt(toRemove[i]);
			}

			// Pass three walks the list in order. lastMeaningfulChapter is the first chapter of
			// the current run of chapters that share a file.
			Chapter lastMeaningfulChapter = null;
			for(int i = 0; i < chapters.Count; ++i) {
				var chapter = chapters[i];
				if(i > 0) {
					var prev = chapters[i - 1];
					if(prev.ZipPath != chapter.ZipPath) {
						// A chapter that starts a new file begins where the previous one ends: a
						// prev at offset 0 with Size 5000 puts this chapter at 5000.
						chapter.ByteOffset = prev.ByteOffset + prev.Size;
						lastMeaningfulChapter = chapter; //start new anchor chain
					}
					else if(!string.IsNullOrEmpty(chapter.Anchor) && chapter.Parent == null) { //anchor chapter not in toc
						// An anchored chapter that is not yet nested shares its file's offset and
						// becomes an anchor child of the run's first chapter.
						chapter.ByteOffset = prev.ByteOffset;
						lastMeaningfulChapter.AddChild(chapter);
						chapter.Parent = lastMeaningfulChapter;
						chapter.IsAnchorChild = true;
					}
					chapter.PrevChapter = prev;
				}
				else {
					lastMeaningfulChapter = chapter;
				}
				if(i < chapters.Count - 1) {
					chapters[i].NextChapter = chapters[i + 1];
				}
				// Chapters with a toc entry keep it. The rest are marked as outside the toc, get a
				// title from the guide when one exists, and take the toc entry of the chapter
				// before them; the first chapter takes the first toc entry.
				if(chapters[i].NcxItem != null) {
					continue;
				}
				chapters[i].IsInToc = false;
				var guide = epubStructure.FindContentGuide(chapters[i].SpineItem);
				if(guide != null) {
					chapters[i].ArtificialTitle = guide.Title;
				}
				if(i == 0) {
					if(ncx.Length > 0) {
						chapters[i].NcxItem = ncx[0];
					}
				}
				else {
					chapters[i].NcxItem = chapters[i - 1].NcxItem;
				}
			}
			chapters.Sort(ChaptersSort);

			//3) make toc-tree structure
			foreach(var refTocChapter in tocCharters) {
				// Pass four nests each toc entry's chapter under its parent entry's chapter,
				// unless an earlier pass already set its parent.
				var section = refTocChapter.Key;
				if(section.Parent == null) {
					continue;
				}
				var sectionChapter = refTocChapter.Value;
				if(sectionChapter.Parent == null) { //not set because anchors
					var parent = tocCharters[section.Parent];
					parent.AddChild(sectionChapter);
					sectionChapter.Parent = parent;
					// Counts as an anchor child only when it is nested in a different chapter of
					// the same file.
					sectionChapter.IsAnchorChild = (sectionChapter != parent && sectionChapter.ZipPath == parent.ZipPath);
				}
			}
			// When Dispose has already set the flag, loading stops before creating an estimator
			// and leaves epubStructure unassigned.
			if(isDisposed) {
				return;
			}
			//4) estimate all pages
			switch(estimation) {
				case PageEstimation.Consts:
					pageEstimator = new ConstBookLengthPageEstimator(chapters.ToArray());
					break;
				case PageEstimation.Dynamic:
					pageEstimator = new DefaultPageCountEstimator(chapters.ToArray());
					break;
				default:
					throw new ArgumentException("unsupported estimation: " + estimation);
			}

			// Assigned last; until this point CreateCoverRetriever and the path lookups see a null
			// structure.
			this.epubStructure = epubStructure;
		}

		/// <summary>
		/// Orders chapters by spine index, and chapters of the same spine item by PlayOrder.
		/// </summary>
		private int ChaptersSort(Chapter one, Chapter two) {
			if(one.SpineIndex == two.SpineIndex) {
				return one.PlayOrder.CompareTo(two.PlayOrder); //ncx and html sections match to the same section
			}
			return one.SpineIndex.CompareTo(two.SpineIndex);
		}

		/// <summary>
		/// Decodes the URL, cuts off the query and then the fragment, and resolves the rest against
		/// the chapter's directory. From OEBPS/Text/ch1.xhtml, ../Images/a.jpg#f becomes
		/// OEBPS/Images/a.jpg. Returns null when the zip has no such entry.
		/// </summary>
		public ContentItem GetItemByRelativePath(Chapter c, string relPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			if(c == null) {
				throw new ArgumentNullException("chapter");
			}
			relPath = UrlUtils.DecodeUrl(relPath);
			var idx = relPath.IndexOf('?');
			if(idx != -1) {
				relPath = relPath.Substring(0, idx);
			}
			idx = relPath.IndexOf('#');
			if(idx != -1) {
				relPath = relPath.Substring(0, idx);
			}
			var absPath = GetAbsolutePath(c, relPath);
			if(absPath == null) {
				return null;
			}
			return epubStructure.FindByZipPath(absPath);
		}

		/// <summary>
		/// A linear scan that returns the first chapter with exactly this zip path, so when a file
		/// has several toc chapters the earliest in list order wins.
		/// </summary>
		public Chapter GetChapterByZipPath(string path) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			foreach(var c in chapters) {
				if(c.ZipPath.Equals(path)) {
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// relPath is resolved as given: no URL decoding and no removal of a query or fragment
		/// happen here.
		/// </summary>
		public Chapter GetChapterByRelativePath(Chapter c, string relPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			if(c == null) {
				throw new ArgumentNullException("chapter");
			}
			var absPath = GetAbsolutePath(c, relPath);
			if(absPath == null) {
				return null;
			}
			return GetChapterByZipPath(absPath);
		}

		/// <summary>
		/// Each leading .. moves up one directory and each leading . is dropped, together with the
		/// slashes after it. Going above the zip root throws InvalidOperationException, for example
		/// ../x from a chapter at the root, whose directory is empty.
		/// </summary>
		private string GetAbsolutePath(Chapter c, string relPath) {
			//relpath can be ../../OEBPS/image.jpg
			var path = Path.GetDirectoryName(c.ZipPath);
			while(relPath.StartsWith(".")) {
				if(relPath.StartsWith("..")) {
					if(!string.IsNullOrEmpty(path)) {
						path = Path.GetDirectoryName(path);
					}
					else {
						throw new InvalidOperationException("cannot go up");
					}
				}
				relPath = relPath.Substring(relPath.StartsWith("..") ? 2 : 1).TrimStart(new[] {'/', '\\'});
			}
			// Backslashes from Path.Combine are turned into forward slashes, the separator zip
			// entry names use.
			path = Path.Combine(path, relPath).Replace('\\', '/');
			if(!zip.ContainsEntry(path)) {
				return null;
			}
			return path;
		}

		public ContentItem GetContentItem(string zipPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			if(string.IsNullOrEmpty(zipPath)) {
				return null;
			}
			return epubStructure.FindByZipPath(zipPath);
		}

		public byte[] GetContent(string zipPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			lock(_getContentLock) {
				if(!zip.ContainsEntry(zipPath)) {
					throw new EntryNotFoundException(zipPath);
				}
				return zip[zipPath].ExtractBytes();
			}
		}

		public long GetContentLength(string zipPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			lock(_getContentLock) {
				if(!zip.ContainsEntry(zipPath)) {
					throw new EntryNotFoundException(zipPath);
				}
				return zip[zipPath].UncompressedSize;
			}
		}

		public Stream GetContentStream(string zipPath) {
			if(isDisposed) {
				throw new ObjectDisposedException("EpubContainer");
			}
			if(!zip.ContainsEntry(zipPath)) {
				throw new EntryNotFoundException(zipPath);
			}
			return zip[zipPath].OpenReader();
		}

		/// <summary>
		/// Decodes the entry bytes as UTF-8; a byte order mark, if present, stays in the string as
		/// a character.
		/// </summary>
		internal string GetUtf8StringContent(string zipPath) {
			var bytes = GetContent(zipPath);
			return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Parser warnings are discarded.
		/// </summary>
		private void epubStructure_OnParserWarning(string warning) {}

		/// <summary>
		/// Sets the flag first so that loading and the guarded lookups stop, then disposes each
		/// owned object and clears its field. A second call finds every field null.
		/// </summary>
		public void Dispose() {
			isDisposed = true;
			if(zip != null) {
				zip.Dispose();
			}
			zip = null;
			if(htmlProcessor != null) {
				htmlProcessor.Dispose();
			}
			htmlProcessor = null;
			if(pageEstimator != null) {
				pageEstimator.Dispose();
			}
			pageEstimator = null;
			if(epubStructure != null) {
				epubStructure.Dispose();
			}
			epubStructure = null;
		}
	}
}
