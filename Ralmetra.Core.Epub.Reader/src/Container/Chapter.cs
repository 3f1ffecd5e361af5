using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Core.Epub.Reader.Container
{
	public class Chapter : IChapter, IEquatable<Chapter>
	{
		private readonly EpubContainer _epubContainer;
		private readonly List<Chapter> _children = new List<Chapter>();

		internal List<Chapter> Links { get; } = new List<Chapter>();

		internal IChapterHtmlWrapper Processor { get; set; }

		internal Chapter(EpubContainer parent, ContentItem spineItem, IChapterHtmlWrapper processor)
		{
			_epubContainer = parent;
			SpineItem = spineItem;
			Processor = processor;
			IsInToc = true;
		}

		#region Content and ncx file items

		/// <summary>
		/// Points to the xhtml file in opf manifest with its zip-path and relative href.
		/// </summary>
		/// <value>The spine item.</value>
		public ContentItem SpineItem { get; internal set; }

		/// <summary>
		/// Gets the zip-path for the chapter item resolved fully from fs root.
		/// </summary>
		/// <value>The zip path.</value>
		public string ZipPath => SpineItem.ArchivePath;

		public bool HasSameHref(string href)
		{
			if (href == null)
				throw new ArgumentNullException(nameof(href));
			return Href == href;
		}

		public string Href => SpineItem.Href;

		/// <summary>
		/// The position of the chapter in the spine. The first position equals to 0.
		/// The position is set by EpubStructure when all chapters are parsed.
		/// </summary>
		/// <value>The spine index.</value>
		public int SpineIndex { get; internal set; }

		/// <summary>
		/// Points to the ncx item with the chapter data - title, playorder, depth, anchor.
		/// This can be null.
		/// </summary>
		/// <value>The ncx item.</value>
		public TocItem NcxItem { get; internal set; }

		public bool IsInToc { get; set; }

		internal string ArtificialTitle { get; set; }

		/// <summary>
		/// Title contains the ncx title or artifial title in case there is no ncx item.
		/// </summary>
		/// <value>The title.</value>
		public string Title => !string.IsNullOrEmpty(ArtificialTitle) ? ArtificialTitle : NcxItem?.Text;

		/// <summary>
		/// The play order value is either taken from the ncx item or is set to 1000000000 if there is no ncx item.
		/// </summary>
		/// <value>The play order.</value>
		public int PlayOrder => NcxItem != null ? NcxItem.PlayOrder : 1000000000;

		/// <summary>
		/// The depth value is either taken from the ncx item or is set to 1 if there is no ncx item.
		/// </summary>
		/// <value>The depth.</value>
		public int Depth => NcxItem != null ? NcxItem.Depth : 1;

		/// <summary>
		/// The anchor id is taken from the optional ncx item. Can be null.
		/// </summary>
		/// <value>The anchor.</value>
		public string Anchor => NcxItem?.Anchor;

		/// <summary>
		/// True if there is ncx item and it has the anchor attribute.
		/// </summary>
		/// <value><c>true</c> if this instance is anchor child; otherwise, <c>false</c>.</value>
		public bool IsAnchorChild { get; internal set; }

		/// <summary>
		/// Points to the next chapter or null if this is the last one.
		/// </summary>
		public IChapter NextChapter { get; internal set; }

		/// <summary>
		/// The next chapter which file path differs from this one or null if this is the last chapter.
		/// </summary>
		/// <returns></returns>
		public IChapter GetNextFileChapter()
		{
			if (NextChapter == null)
			{
				return null;
			}

			// Chapters that share a file with this one are skipped, recursively, until a chapter
			// with a different ZipPath is found.
			if (NextChapter.ZipPath != ZipPath)
			{
				return NextChapter;
			}

			return NextChapter.GetNextFileChapter();
		}

		/// <summary>
		/// Points to the previous chapter or null if this is the first one.
		/// </summary>
		public IChapter PrevChapter { get; internal set; }

		/// <summary>
		/// The prev chapter which file path differs from this one or null if this is the first chapter.
		/// </summary>
		/// <returns></returns>
		public IChapter GetPrevFileChapter()
		{
			if (PrevChapter == null)
			{
				return null;
			}

			// The same search as for the next chapter, walking backwards.
			if (PrevChapter.ZipPath != ZipPath)
			{
				return PrevChapter;
			}

			return PrevChapter.GetPrevFileChapter();
		}

		#endregion

		#region Children and parent chapters

		/// <summary>
		/// Gets the parent null or of class Chapter that needs to be casted to get all data. It is null if chapter has no parent.
		/// </summary>
		public IChapter Parent { get; private set; }

		/// <summary>
		/// Sets the Parent property
		/// </summary>
		/// <param name="parent"></param>
		internal void UpdateParent(IChapter parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// Add chapter to the local IChapter list
		/// </summary>
		/// <param name="c"></param>
		internal void AddChild(Chapter c)
		{
			// A chapter is added only once; duplicates are detected with the ZipPath and Anchor
			// equality below.
			if (!_children.Contains(c))
			{
				_children.Add(c);
			}
		}

		/// <summary>
		/// Gets the list of child chapters. The list is empty if there is none.
		/// </summary>
		/// <returns></returns>
		public IChapter[] GetChildren()
		{
			return _children.Cast<IChapter>().ToArray();
		}

		/// <summary>
		/// The number of chapters or subchapters this chapter has.
		/// </summary>
		/// <value>The size of the child.</value>
		public int ChildCount => _children.Count;
		#endregion

		#region HTML Body content length and file Offset

		/// <summary>
		/// True if the chapter is the last on opf:spine 
		/// </summary>
		/// <value><c>true</c> if this instance is last; otherwise, <c>false</c>.</value>
		public bool IsLast => NextChapter == null;

		/// <summary>
		/// True if the chapter is the first on opf:spine
		/// </summary>
		/// <value><c>true</c> if this instance is first; otherwise, <c>false</c>.</value>
		public bool IsFirst => PrevChapter == null;

		public long Size => SpineItem.Size;

		/// <summary>
		/// The logical offset of the body content for this chapter in bytes measured from the begining of the book.
		/// This value is used to calculate the proper page node when number of nodes per page is defined.
		/// The offset value is set after creating chapters by the EpubStructure.
		/// </summary>
		/// <value>The byte offset.</value>
		public long ByteOffset { get; internal set; }
		#endregion

		#region Page count

		/// <summary>
		/// Gets the number of pages in this chapter: the actual page count when it is known,
		/// otherwise the estimated one.
		/// </summary>
		public int PageCount
		{
			get
			{
				// An exact count, once set, replaces the estimate until ResetActualPageCount is
				// called.
				if (ActualPageCountIsKnown)
				{
					return ActualPageCount;
				}
				return EstimatedPageCount;
			}
		}

		/// <summary>
		/// This method is called only in case we can calculate pages number exactly
		/// </summary>
		/// <param name="count"></param>
		public void SetActualPageCount(int count)
		{
			// Zero and negative counts are rejected, so a known actual count is always at least 1.
			if (count <= 0)
			{
				throw new ArgumentException();
			}

			ActualPageCount = count;
			ActualPageCountIsKnown = true;
		}

		public void ResetActualPageCount()
		{
			ActualPageCountIsKnown = false;
		}

		internal bool ActualPageCountIsKnown { get; private set; } = false;

		/// <summary>
		/// Exact page count. This is only set when the chapter is being displayed.
		/// It can never be set up front.
		/// </summary>
		internal int ActualPageCount { get; private set; } = 0;

		/// <summary>
		/// Estimated page count is set when structure is being parsed.
		/// </summary>
		internal int EstimatedPageCount { get; set; }
		#endregion

		#region Content

		/// <summary>
		/// Gets the list of styles within opf manifest
		/// </summary>
		/// <returns></returns>
		public ContentItem[] GetStyles()
		{
			return Css.ToArray();
		}

		/// <summary>
		/// Gets the list of scripts within opf manifest
		/// </summary>
		/// <returns></returns>
		public ContentItem[] GetScripts()
		{
			return Scripts.ToArray();
		}
		
		/// <summary>
		/// Gets the list of style items for this chapter.
		/// </summary>
		/// <value>The styles.</value>
		internal List<ContentItem> Css { get; } = new List<ContentItem>();


		/// <summary>
		/// Gets the list of script items for this chapter.
		/// </summary>
		/// <value>The styles.</value>
		internal List<ContentItem> Scripts { get; } = new List<ContentItem>();

		/// <summary>
		/// Gets the list of image items for this chapter.
		/// </summary>
		/// <value>The images.</value>
		internal List<ImageData> Images { get; } = new List<ImageData>();

		/// <summary>
		/// Gets the images.
		/// </summary>
		/// <returns>The images.</returns>
		public ImageData[] GetImages()
		{
			return Images.ToArray();
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <returns>The image.</returns>
		/// <param name="zipPath">Zip path.</param>
		public ImageData GetImage(string zipPath)
		{
			foreach (var img in Images)
			{
				if (img.Image.ArchivePath == zipPath)
				{
					return img;
				}
			}
			return null;
		}

		public bool HasImages => Images.Count > 0;

		public bool HasTables { get; set; }

		public bool NeedsProcessingOnRotate => HasTables || HasImages;

		public Chapter[] GetLinkedChapters()
		{
			return Links.ToArray();
		}

		/// <summary>
		/// Holds anchors defined in html - <id="anchor-id" name="anchor-name" ...>. This is filled when the chapter file is parsed in the EpubStructure.
		/// </summary>
		/// <value>The anchors.</value>
		private Dictionary<string, HtmlAnchor> Anchors { get; } = new Dictionary<string, HtmlAnchor>();
		internal void AddAnchor(string id, int pos)
		{
			// Assigning by key means a repeated id keeps the last position that was added.
			Anchors[id] = new HtmlAnchor(id)
			{
				FilePosition = pos
			};
		}

		/// <summary>
		/// Gets the list of html anchors defined for this chapter.
		/// </summary>
		/// <returns>The anchors.</returns>
		public List<HtmlAnchor> GetAnchors()
		{
			if (Anchors.Count == 0)
			{
				return new List<HtmlAnchor>();
			}

			var array = new HtmlAnchor[Anchors.Count];
			Anchors.Values.CopyTo(array, 0);
			return new List<HtmlAnchor>(array);
		}

		/// <summary>
		/// Gets the anchor with specified ID. Null if not found.
		/// </summary>
		/// <returns>The anchor.</returns>
		/// <param name="id">Identifier.</param>
		public HtmlAnchor GetAnchor(string id)
		{
			// This throws if id is null.
			return Anchors.ContainsKey(id) ? Anchors[id] : null;
		}

		public int GetAnchorPosition(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentException("id");
			}

			var anchor = GetAnchor(id);

			if (anchor != null)
			{
				return anchor.FilePosition;
			}
			// An unknown id gives 0, the start of the chapter, and is not treated as an error.
			return 0;
		}

		/// <summary>
		/// The HTML body class parsed from the corresponding html element is prettified: multiple whitespaces replaced into single space.
		/// </summary>
		/// <value>The body class.</value>
		public string BodyClass { get; internal set; }

		/// <summary>
		/// The HTML body style parsed from the corresponding html element is prettified: multiple whitespaces replaced into single space.
		/// </summary>
		/// <value>The body style.</value>
		public string BodyStyle { get; internal set; }

		public string GetContent(string wholeHtml)
		{
			if (Processor == null)
			{
				throw new InvalidOperationException("no html processor set");
			}

			if (wholeHtml == null)
			{
				throw new ArgumentNullException(nameof(wholeHtml));
			}

			return Processor.StripContent(wholeHtml);
		}

		public string GetRawContent()
		{
			return _epubContainer.GetUtf8StringContent(ZipPath);
		}

		#endregion

		public Chapter[] GetInnerChapters()
		{
			if (ChildCount == 0)
			{
				return Array.Empty<Chapter>();
			}

			var result = new List<Chapter>();
			foreach (var t in _children)
			{
				// Only children in the same file count as inner chapters; children in other files
				// are left out.
				if (t.ZipPath == ZipPath)
				{
					result.Add(t);
				}
			}

			return result.ToArray();
		}

		public bool Equals(Chapter other)
		{
			// Two chapters are equal when they have the same ZipPath and Anchor; title and spine
			// position are ignored.
			return ZipPath.Equals(other.ZipPath) && Anchor == other.Anchor;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return (obj is Chapter chapter) && Equals(chapter);
		}

		public override int GetHashCode()
		{
			// This uses the same fields as Equals, with a null anchor adding 0.
			return ZipPath.GetHashCode() + (Anchor?.GetHashCode() ?? 0);
		}

		public override string ToString()
		{
			return $"{Title} {ZipPath}#{Anchor}[spine={SpineIndex},play={PlayOrder}]";
		}

		/// <summary>
		/// Determines whether is compatible with the specified chapter c.
		/// </summary>
		/// <returns><c>true</c> if this instance is compatible with the specified chapter c; otherwise, <c>false</c>.</returns>
		/// <param name="c">C.</param>
		public bool IsCompatibleWith(Chapter c)
		{
			if (Equals(c))
			{
				return true;
			}

			// The other chapter's head is parsed on demand so that its Css and Scripts lists are
			// filled before they are compared.
			if (!c.HeadIsParsed)
			{
				if (Processor == null)
				{
					return false;
				}

				Processor.ParseHead(c);
			}
			if (!HeadIsParsed)
			{
				if (Processor == null)
				{
					return false;
				}

				Processor.ParseHead(this);
			}

			if (!CompareContentList(Css, c.Css) ||
				!CompareContentList(Scripts, c.Scripts))
			{
				return false;
			}

			return true;
		}

		private bool CompareContentList(List<ContentItem> my, List<ContentItem> other)
		{
			// The lists must have the same length and every item must appear in the other; order
			// is ignored, and duplicates are not counted separately.
			if (my.Count != other.Count)
			{
				return false;
			}

			for (int i = 0; i < my.Count; i++)
			{
				if (!other.Contains(my[i]))
				{
					return false;
				}
			}

			return true;
		}

		private bool _copiedToChildren = false;

		internal void CopyParseInfoToAnchorChildren()
		{
			// The copy runs only once, because the AddRange calls below would duplicate entries if
			// it ran again.
			if (_copiedToChildren)
			{
				return;
			}

			foreach (var ch in _children)
			{
				// Only anchor children in the same file share this chapter's parse results.
				if (ch.ZipPath != ZipPath)
				{
					continue;
				}

				ch.ContentIsParsed = ContentIsParsed;
				ch.HeadIsParsed = HeadIsParsed;

				foreach (var kv in Anchors)
				{
					// Anchors the child already has are kept; only missing ids are copied from the
					// parent.
					if (!ch.Anchors.ContainsKey(kv.Key))
					{
						ch.Anchors.Add(kv.Key, kv.Value);
					}
				}

				ch.Css.AddRange(Css);
				ch.Images.AddRange(Images);
				ch.Links.AddRange(Links);
				ch.Scripts.AddRange(Scripts);
			}
			_copiedToChildren = true;
		}

		/// <summary>
		/// True if the <head> tag content is parsed. When this is true attributes like <title> or <meta> are set.
		/// </summary>
		/// <value><c>true</c> if head is parsed; otherwise, <c>false</c>.</value>
		public bool HeadIsParsed { get; internal set; }

		/// <summary>
		/// True if content.opf file is being processed when the chapter content is parsed. 
		/// The content is parsed when the chapter is displayed or needs to be processed like when user wants to change background color.
		/// </summary>
		/// <value><c>true</c> if content is parsed; otherwise, <c>false</c>.</value>
		public bool ContentIsParsed { get; internal set; }
	}
}
