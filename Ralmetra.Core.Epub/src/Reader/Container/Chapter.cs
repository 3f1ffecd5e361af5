/*
 * Represents one entry in the reading order: a spine file, optionally narrowed by a TOC entry and
 * its anchor. Chapters are linked both as a list (PrevChapter/NextChapter) and as a tree
 * (Parent/children). The container and the chapter's processor fill in the resources found in the
 * file (stylesheets, scripts, images, links and anchor positions). The page estimators read the
 * page-count state. Equality is ZipPath plus Anchor, so several chapters can share one file and
 * differ only by anchor.
 */
using System.Collections.Generic;
using System;
using Ralmetra.Core.Epub.Reader.Model;

namespace Ralmetra.Core.Epub.Reader.Container
{

    public class Chapter
    {
        private bool isInToc;

        /// <summary>
        /// Only the owning container, processor and spine item are set here; ordering, tree links
        /// and the TOC entry are assigned later through the internal setters.
        /// </summary>
        internal Chapter(EpubContainer parent, ContentItem spineItem, IChapterHtmlWrapper processor)
        {
            this.ctx = parent;
            SpineItem = spineItem;
            Processor = processor;
            IsInToc = true;
        }

        internal IChapterHtmlWrapper Processor { get; set; }
        public int SpineIndex { get; internal set; }
        public ContentItem SpineItem { get; internal set; }
        public TocItem NcxItem { get; internal set; }
        private List<Chapter> children = new List<Chapter>();
        internal List<ContentItem> css = new List<ContentItem>();
        internal List<ContentItem> scripts = new List<ContentItem>();
        internal List<ImageData> images = new List<ImageData>();
        internal List<Chapter> links = new List<Chapter>();
        private Dictionary<string, HtmlAnchor> anchors = new Dictionary<string, HtmlAnchor>();
        private readonly EpubContainer ctx;

        public bool IsInToc
        {
            set { isInToc = value; }
        }

        internal string ArtificialTitle { get; set; }

        /// <summary>
        /// An artificial title wins; otherwise the TOC text is used, and a chapter with no TOC
        /// entry has an empty title.
        /// </summary>
        public string Title
        {
            get
            {
                if (!string.IsNullOrEmpty(ArtificialTitle))
                    return ArtificialTitle;

                if (NcxItem == null)
                    return string.Empty;

                return NcxItem.Text;
            }
        }
        public int PlayOrder
        {
            get
            {
                // Chapters without a TOC entry report 1000000000, which places them after any TOC
                // entry with a smaller play order.
                if (NcxItem == null)
                    return 1000000000;

                return NcxItem.PlayOrder;
            }
        }

        public string Anchor
        {
            get
            {
                if (NcxItem == null)
                    return null;

                return NcxItem.Anchor;
            }
        }
        public bool IsAnchorChild { get; internal set; }

        public Chapter NextChapter { get; internal set; }

        /// <summary>
        /// Skips following chapters in the same file, such as anchor sections, and returns the
        /// first chapter of a different file, or null at the end. For example, with a.html#1,
        /// a.html#2, b.html, calling this on a.html#1 returns b.html.
        /// </summary>
        public Chapter GetNextFileChapter()
        {
            if (IsLast)
                return null;

            if (NextChapter.ZipPath != this.ZipPath)
                return NextChapter;

            return NextChapter.GetNextFileChapter();
        }

        public Chapter PrevChapter { get; internal set; }

        public Chapter GetPrevFileChapter()
        {
            if (IsFirst)
                return null;

            if (PrevChapter.ZipPath != this.ZipPath)
                return PrevChapter;

            return PrevChapter.GetPrevFileChapter();
        }

        public Chapter Parent { get; internal set; }

        /// <summary>
        /// Duplicates are detected with Equals, meaning the same ZipPath and Anchor.
        /// </summary>
        internal void AddChild(Chapter c)
        {
            if (!children.Contains(c))
                children.Add(c);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the child list.
        /// </summary>
        public Chapter[] GetChildren()
        {
            return children.ToArray();
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        public bool IsLast
        {
            get { return NextChapter == null; }
        }

        public bool IsFirst
        {
            get { return PrevChapter == null; }
        }

        public long Size { get { return SpineItem.Size; } }

        public long ByteOffset { get; internal set; }

        /// <summary>
        /// Only positive counts are accepted; setting one marks the count as known, and
        /// DefaultPageCountEstimator then uses it instead of its size-based guess.
        /// </summary>
        public void SetActualPageCount(int count)
        {
            if (count <= 0)
                throw new ArgumentException();

            ActualPageCount = count;
            ActualPageCountIsKnown = true;
        }

        /// <summary>
        /// Only the flag is cleared; the old ActualPageCount value stays but is ignored while the
        /// flag is false.
        /// </summary>
        public void ResetActualPageCount()
        {
            ActualPageCountIsKnown = false;
        }

        internal bool ActualPageCountIsKnown { get; private set; }
        internal int ActualPageCount { get; private set; }
        internal int EstimatedPageCount { set { estimatedPageCount = value; } }
        private int estimatedPageCount;

        /// <summary>
        /// Two chapters are compatible when they are equal, or when both heads are parsed and they
        /// use the same stylesheets and scripts. Unparsed heads are parsed on demand using this
        /// chapter's Processor, including c's head. Without a processor the result is false.
        /// </summary>
        public bool IsCompatibleWith(Chapter c)
        {
            if (c == null)
                return false;

            if (this.Equals(c))
                return true;

            if (!c.HeadIsParsed)
            {
                if (Processor == null)
                    return false;

                Processor.ParseHead(c);
            }

            if (!HeadIsParsed)
            {
                if (Processor == null)
                    return false;

                this.Processor.ParseHead(this);
            }

            if (!CompareContentList(this.css, c.css))
                return false;

            if (!CompareContentList(this.scripts, c.scripts))
                return false;

            return true;
        }

        /// <summary>
        /// Order is ignored and only membership is checked, after an equal count. For example, [a,
        /// a] against [a, b] passes, because the counts match and a is in the other list.
        /// </summary>
        private bool CompareContentList(List<ContentItem> my, List<ContentItem> other)
        {
            if (my.Count != other.Count)
                return false;
            for (int i = 0; i < my.Count; i++)
            {
                if (!other.Contains(my[i]))
                    return false;
            }

            return true;
        }

        private bool copiedToChildren;
        
        /// <summary>
        /// Runs at most once per chapter. It gives children in the same file the parse flags, any
        /// anchors they lack, and this chapter's resource lists. The lists are appended, not
        /// merged.
        /// </summary>
        internal void CopyParseInfoToAnchorChildren()
        {
            if (copiedToChildren)
                return;

            foreach (var ch in children)
            {
                // Children in another file have their own content and are not given this file's
                // data.
                if (ch.ZipPath != this.ZipPath)
                    continue;

                ch.ContentIsParsed = ContentIsParsed;
                ch.HeadIsParsed = HeadIsParsed;
                foreach (var a in anchors)
                {
                    if (!ch.anchors.ContainsKey(a.Key))
                        ch.anchors.Add(a.Key,a.Value);
                }
                ch.css.AddRange(css);
                ch.images.AddRange(images);
                ch.links.AddRange(links);
                ch.scripts.AddRange(scripts);
            }

            copiedToChildren = true;
        }


        public bool HeadIsParsed { get; internal set; }
        public bool ContentIsParsed { get; internal set; }

        public ImageData GetImage(string zipPath)
        {
            foreach (var img in images)
            {
                if (img.Image.ZipPath == zipPath)
                    return img;
            }

            return null;
        }

        public bool HasImages
        {
            get { return images.Count > 0; }
        }

        public bool HasTables
        {
            get;
            set;
        }

        public bool NeedsProcessingOnRotate
        {
            get { return HasTables || HasImages; }
        }

        /// <summary>
        /// A repeated id replaces the earlier anchor and its position.
        /// </summary>
        internal void AddAnchor(string id, int pos)
        {
            anchors[id] = new HtmlAnchor(id){FilePosition = pos};
        }

        /// <summary>
        /// Returns a new list each time, so callers cannot change the anchor map.
        /// </summary>
        public List<HtmlAnchor> GetAnchors()
        {
            if (anchors.Count == 0)
                return new List<HtmlAnchor>();

            var ret = new HtmlAnchor[anchors.Count];
            anchors.Values.CopyTo(ret, 0);
            return new List<HtmlAnchor>(ret);
        }

        public HtmlAnchor GetAnchor(string id)
        {
            if (anchors.ContainsKey(id))
                return anchors[id];

            return null;
        }

        /// <summary>
        /// An empty id is rejected; an unknown id gives position 0, the start of the file.
        /// </summary>
        public int GetAnchorPosition(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("id");

            var a = GetAnchor(id);
            if (a == null)
                return 0;

            return a.FilePosition;
        }

        public string BodyClass { get; internal set; }

        public string BodyStyle { get; internal set; }

        public string GetRawContent()
        {
            return ctx.GetUtf8StringContent(ZipPath);
        }

        #region Equals & ToString

        public override bool Equals(object obj)
        {
            Chapter c = obj as Chapter;

            if (c == null)
                return false;
            
            // ZipPath comes from SpineItem, so both chapters need a spine item for this to work.
            return (this.ZipPath.Equals(c.ZipPath) && this.Anchor == c.Anchor);
        }

        public override int GetHashCode()
        {
            // Uses the same two parts as Equals, so equal chapters hash alike; a null anchor adds
            // 0.
            return this.ZipPath.GetHashCode() + (Anchor != null ?Anchor.GetHashCode():0);
        }

        public override string ToString()
        {
            return string.Format("{2} {0}#{3}[spine={1},play={4}]", ZipPath, SpineIndex, Title, Anchor,PlayOrder);
        }
        #endregion
        public string ZipPath { get { return SpineItem.ZipPath; } }
    }
}
