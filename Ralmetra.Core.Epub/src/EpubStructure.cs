/*
 * Builds an in-memory model of an EPUB package from a storage container: it reads
 * META-INF/container.xml to find the OPF path, parses the OPF manifest, spine and guide, then
 * parses the NCX table of contents. Every parse step goes through one static HTML parser held
 * under a static lock. Later lookups by href, archive path or spine position search the
 * dictionaries and lists filled during parsing. In non-strict mode a lookup can also register
 * archive files that the manifest or spine left out, putting them back at the spine index recorded
 * when their itemref was skipped. Serialize and Deserialize write and read the parsed state in one
 * fixed field order, so a structure can be restored without parsing the archive again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Daltevan.Storage;
using Majestic12;
using Xplat.Linq;

namespace Ralmetra.Core.Epub
{
	public class EpubStructure : IDisposable
	{
		#region statics

		private const string Tag = "EpubStructure";

		/// <summary>
		/// Numbers the ids ("lgm-gen-N") of items that FindByPathInSpine creates; it is serialized
		/// so ids stay unique after a restore.
		/// </summary>
		private int generatedContentCount;

		protected const string CONTAINER = "META-INF/container.xml";
		protected internal IStorageContainer EpubArchive { get; set; }
		/// <summary>
		/// Guards the single parser shared by all instances; ParseStructure holds it for the whole
		/// parse and ParserInstance takes it again, which C# Monitor locks allow on the same
		/// thread.
		/// </summary>
		protected static readonly object parserLock = new object();

		/// <summary>
		/// When true, lookups do not fall back to raw archive entries and duplicate manifest paths
		/// are dropped. A missing TOC, an empty toc id, an empty TOC or a bad navpoint throws
		/// instead of only warning.
		/// </summary>
		public bool IsStrict { get; private set; }
		#endregion

		protected static HTMLparser parser;
		/// <summary>
		/// Clone of the OPF package open tag; its version attribute feeds Meta.Version, and
		/// parseOpf throws if it was never set.
		/// </summary>
		protected internal HTMLchunk packageChunk;
		protected Dictionary<string, ContentItem> allItems = new Dictionary<string, ContentItem>();
		/// <summary>
		/// Filled only from manifest parsing and Deserialize; items created by FindByPathInSpine go
		/// into allItems only.
		/// </summary>
		protected Dictionary<string, ContentItem> archivePathMap = new Dictionary<string, ContentItem>();
		protected List<ContentItem> spineItems = new List<ContentItem>();
		/// <summary>
		/// Roots of the NCX tree; navPoints holds every nav point flattened in document order and
		/// then sorted by play order.
		/// </summary>
		internal List<TocItem> topLevelNavPoints = new List<TocItem>();
		protected List<TocItem> navPoints = new List<TocItem>();
		protected List<GuideItem> guideItems = new List<GuideItem>();
		protected List<ContentItem> textContent = new List<ContentItem>();
		protected Dictionary<GuideItemType, GuideItem> knownGuideItems = new Dictionary<GuideItemType, GuideItem>();
		/// <summary>
		/// Spine idrefs that had no manifest entry, mapped to the spine index they would have
		/// taken; filled only in non-strict mode and used up by FindByPathInSpine.
		/// </summary>
		private readonly Dictionary<string, int> missingSpineIds = new Dictionary<string, int>();

		protected EpubStructure() { }

		public EpubStructure(IStorageContainer epubArchive) : this(epubArchive, null, false) { }

		/// <summary>
		/// The handler is attached before ParseStructure so it receives warnings raised during
		/// parsing; any EpubStructureException from parsing leaves the constructor.
		/// </summary>
		public EpubStructure(IStorageContainer epubArchive, Action<string> warningHandler, bool strict)
		{
			if (epubArchive == null)
			{
				throw new ArgumentNullException();
			}
			if (warningHandler != null)
			{
				OnParserWarning += warningHandler;
			}
			IsStrict = strict;
			EpubArchive = epubArchive;
			ParseStructure();
		}

		/// <summary>
		/// Restores state written by Serialize; IsStrict stays false, so lookups that fall back to
		/// archive entries call EpubArchive and need the archive to be supplied.
		/// </summary>
		public EpubStructure(BinaryReader reader, IStorageContainer epubArchive = null)
		{
			Deserialize(reader);
			if (epubArchive != null)
			{
				EpubArchive = epubArchive;
			}
		}

		/// <summary>
		/// Linear suffix search; it returns the first match in dictionary order, so "a.html" also
		/// matches "text/xa.html".
		/// </summary>
		private ContentItem FindArchivePath(string path)
		{
			return allItems.Values.FirstOrDefault(item => item.ArchivePath.EndsWith(path));
		}

		/// <summary>
		/// First tries archivePathMap with "OEBPS" prefixed, e.g. "text/ch1.html" becomes
		/// "OEBPS/text/ch1.html"; otherwise resolves path against top and falls back to the suffix
		/// search.
		/// </summary>
		public ContentItem FindByRelativePath(string top, string path)
		{
			string bestGuess = "OEBPS" + (path.StartsWith("/") ? string.Empty : "/") + path;
			ContentItem bestGuessContent = null;
			if (archivePathMap.ContainsKey(bestGuess))
			{
				bestGuessContent = archivePathMap[bestGuess];
				if (bestGuessContent != null)
					return bestGuessContent;
			}

			string fullPath = GetAbsolutePath(top, path);
			return FindArchivePath(fullPath);
		}

		/// <summary>
		/// Resolves path against the directory of top by consuming leading "./", "../" and "."
		/// before combining, then turns backslashes into "/". Example: top "OEBPS/text/ch1.html"
		/// and path "../img/a.png" give parent "OEBPS/text", popped to "OEBPS", so the result is
		/// "OEBPS/img/a.png".
		/// </summary>
		private string GetAbsolutePath(string top, string path)
		{
			string absPath = null;
			// An empty or root top means path is already relative to the archive root; only its
			// separators are normalized.
			if (String.IsNullOrEmpty(top) || top == "/")
			{
				absPath = path;
			}
			else
			{
				string parent = Path.GetDirectoryName(top);
				// A "../" beyond the archive root is warned about and stops at the root, so
				// Path.Combine then sees whatever remains.
				while (path.StartsWith("."))
				{
					if (path.StartsWith("./") || path.StartsWith(".\\"))
					{
						path = path.Substring(2);
					}
					else if (path.StartsWith("../") || path.StartsWith("..\\"))
					{
						path = path.Substring(3);

						if (String.IsNullOrEmpty(parent))
						{
							FireParserWarning("WARN: relative path " + path + " climbs above the archive root");
							parent = string.Empty;
							continue;
						}
						// The trailing separator is trimmed so GetDirectoryName drops the last
						// directory instead of returning the same one.
						if (parent.EndsWith("\\") || parent.EndsWith("/"))
						{
							parent = parent.Substring(0, parent.Length - 1);
						}
						// At the top level GetDirectoryName yields an empty string or null, so the
						// next "../" reaches the root warning above.
						parent = Path.GetDirectoryName(parent) ?? string.Empty;

					}
					else
					{
						// A leading dot not followed by a separator is stripped one character per
						// pass.
						path = path.Substring(1);
					}
				}

				absPath = Path.Combine(parent, path);
			}

			absPath = absPath.Replace('\\', '/');
			return absPath;
		}

		/// <summary>
		/// Exact match on archive path. In non-strict mode an archive entry missing from the
		/// manifest comes back as a new ContentItem whose id and href are the path and whose media
		/// type is "unknown"; that item is not stored. A null or empty path throws.
		/// </summary>
		public ContentItem FindByArchivePath(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				throw new ArgumentException("path");
			}
			foreach (KeyValuePair<string, ContentItem> entry in allItems)
			{
				if (entry.Value.ArchivePath.Equals(path))
				{
					return entry.Value;
				}
			}
			if (IsStrict)
			{
				return null;
			}
			IStorageFile zipEntry = EpubArchive.GetFile(path);
			if (zipEntry == null)
			{
				return null;
			}
			return new ContentItem { Href = path, Id = path, MediaType = "unknown", Size = zipEntry.Size, ArchivePath = path };
		}

		public ContentItem FindByPathInSpine(string path)
		{
			return FindByPathInSpine(path, true);
		}

		/// <summary>
		/// The decoded href loses its fragment ("ch2.html#p3" becomes "ch2.html") and is matched
		/// against spine hrefs first. In non-strict mode it is then resolved against OpdsDir,
		/// checked in the archive, and matched to a manifest item by archive path. A file that only
		/// the archive has is created and registered.
		/// </summary>
		public ContentItem FindByPathInSpine(string path, bool shouldBeInSpine)
		{
			if (String.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}
			path = UrlUtils.DecodeUrl(path);
			int hash = path.IndexOf('#');
			if (hash != -1)
			{
				path = path.Substring(0, hash);
			}
			foreach (ContentItem item in spineItems)
			{
				if (item.Href.Equals(path))
				{
					return item;
				}
			}
			if (IsStrict)
			{
				return null;
			}
			// The trailing "/" makes OpdsDir itself the parent, so "OEBPS" and "text/ch2.html"
			// give "OEBPS/text/ch2.html"; an empty OpdsDir gives top "/", and the path is used as
			// is.
			string zipPath = GetAbsolutePath(OpdsDir + "/", path);
			IStorageFile zipEntry = null;
			// An ArgumentException from GetFile is treated as a missing entry.
			try
			{
				zipEntry = EpubArchive.GetFile(zipPath);
			}
			catch (ArgumentException)
			{
			}

			if (zipEntry == null)
			{
				return null;
			}

			foreach (KeyValuePair<string, ContentItem> entry in allItems)
			{
				if (entry.Value.ArchivePath.Equals(zipPath))
				{
					if (shouldBeInSpine)
					{
						FireParserWarning(string.Format("WARN: item {0} was not listed in spine but is present in epub and in manifest", path));
					}
					return entry.Value;
				}
			}

			FireParserWarning(string.Format("WARN: item {0} was not listed in spine but is present in epub", path));
			var newItem = new ContentItem { Id = string.Format("lgm-gen-{0}", ++generatedContentCount), Href = path, ArchivePath = zipPath, Size = zipEntry.Size };
			string ext = Path.GetExtension(path);

			bool inSpine = false;
			// Only markup extensions join the spine; image types take their media type from the
			// extension (".jpg" gives "image/jpg"). Matching is case-sensitive, so ".HTML" falls
			// to the default.
			switch (ext)
			{
				case ".html":
				case ".xhtml":
				case ".xml":
					newItem.MediaType = "text/html";
					inSpine = true;
					break;
				case ".jpeg":
				case ".gif":
				case ".jpg":
				case ".png":
				case ".bmp":
					newItem.MediaType = "image/" + ext.Substring(1);
					break;
				case ".css":
					newItem.MediaType = "text/css";
					break;
				default:
					newItem.MediaType = "application/octet-stream";
					break;
			}

			string isMissingId = null;
			// A pending idref matches when it equals the resolved path or ends it; the item then
			// takes that id so the spine's reference now resolves.
			if (missingSpineIds.Count > 0)
			{
				foreach (var idEntry in missingSpineIds)
				{
					if (idEntry.Key.Equals(zipPath) || zipPath.EndsWith(idEntry.Key))
					{
						isMissingId = idEntry.Key;
						newItem.Id = isMissingId;
						break;
					}
				}
			}

			allItems[newItem.Id] = newItem;

			if (inSpine)
			{
				if (isMissingId != null)
				{
					// Reinserts at the index recorded when the itemref was skipped, which restores
					// reading order.
					spineItems.Insert(missingSpineIds[isMissingId], newItem);
				}
				else
				{
					spineItems.Add(newItem);
				}
			}

			if (isMissingId != null)
			{
				// The pending id is removed even for non-markup items, so each one is matched at
				// most once.
				missingSpineIds.Remove(isMissingId);
			}

			return newItem;
		}

		/// <summary>
		/// Compares with ContentItem.Equals and returns null when ci has no guide entry.
		/// </summary>
		public GuideItem FindContentGuide(ContentItem ci)
		{
			if (ci == null)
			{
				throw new ArgumentNullException();
			}
			foreach (GuideItem gi in guideItems)
			{
				if (gi.Content.Equals(ci))
				{
					return gi;
				}
			}
			return null;
		}

		/// <summary>
		/// Only types other than TEXT and UNKNOWN are stored here, so those two always return null.
		/// </summary>
		public GuideItem GetGuideItem(GuideItemType type)
		{
			return knownGuideItems.ContainsKey(type) ? knownGuideItems[type] : null;
		}

		public int GetSpineIndex(ContentItem item)
		{
			for (int i = 0, len = spineItems.Count; i < len; i++)
			{
				if (spineItems[i].Equals(item))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// A null entry passes null on, and the string overload then throws ArgumentNullException.
		/// </summary>
		public int GetArchiveEntryTocOrder(IStorageFile entry)
		{
			return GetArchiveEntryTocOrder(entry != null ? entry.Path : null);
		}

		/// <summary>
		/// Spine index of the item whose archive path equals filename exactly, or -1.
		/// </summary>
		public int GetArchiveEntryTocOrder(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException("filename");
			}
			for (int i = 0, len = spineItems.Count; i < len; i++)
			{
				if (spineItems[i].ArchivePath.Equals(filename))
				{
					return i;
				}
			}
			return -1;
		}

		public int GetFileTocOrder(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException();
			}
			for (int i = 0, len = spineItems.Count; i < len; i++)
			{
				if (spineItems[i].ArchivePath.Equals(filename))
				{
					return i;
				}
			}
			return -1;
		}

		#region Properties

		/// <summary>
		/// Directory of the OPF file with "/" separators, e.g. "OEBPS" for "OEBPS/content.opf", or
		/// empty when the OPF is at the archive root.
		/// </summary>
		public string OpdsDir { get; private set; }

		public string OpfPath { get; protected set; }

		/// <summary>
		/// The manifest item named by the spine's toc attribute; null when the attribute is absent
		/// in non-strict mode.
		/// </summary>
		public ContentItem Toc { get; protected set; }

		/// <summary>
		/// Cover may be null if no cover is present
		/// </summary>
		public ContentItem Cover { get; private set; }

		public Metadata Meta { get; protected set; }

		/// <summary>
		/// Returns new arrays, so callers cannot change the internal collections, though the items
		/// themselves are shared.
		/// </summary>
		public ContentItem[] GetManifest()
		{
			var copy = new ContentItem[allItems.Count];
			allItems.Values.CopyTo(copy, 0);
			return copy;
		}

		public ContentItem[] GetSpine()
		{
			return spineItems.ToArray();
		}

		public ContentItem[] GetGuideTextContent()
		{
			return textContent.ToArray();
		}

		public TocItem[] GetNcx()
		{
			return navPoints.ToArray();
		}

		public GuideItem[] GetGuide()
		{
			return guideItems.ToArray();
		}
		#endregion

		/// <summary>
		/// Creates the shared parser on first use under parserLock.
		/// </summary>
		protected static HTMLparser ParserInstance
		{
			get
			{
				lock (parserLock)
				{
					if (parser == null)
					{
						parser = ParserUtils.CreateEpubStructureParser();
					}

					return parser;
				}
			}
		}
		/// <summary>
		/// Reads the structure from the specified epub archive file. To read the
		/// structure from another epub file you must create another instance of
		/// this class
		/// </summary>
		private void ParseStructure()
		{
			byte[] data = GetContent(CONTAINER);
			if (data == null)
			{
				throw new EpubStructureException("Invalid epub file: unable to find META-INF/container.xml");
			}

			// The static parser is used for container.xml, then the OPF, then the TOC, and is
			// reinitialized for each; CleanUp runs in finally even when parsing throws.
			lock (parserLock)
			{
				HTMLparser p = ParserInstance;
				try
				{
					p.Init(data);
					HTMLchunk chunk = null;
					bool hasMoreData = true;
					while (hasMoreData && (chunk = p.ParseNext()) != null)
					{
						if (chunk.oType == HTMLchunkType.OPENTAG && chunk.sTag.Equals("rootfile"))
						{
							OpfPath = chunk.GetAttributeValue("full-path");
							// Stops at the first rootfile with a non-empty full-path; later
							// rootfiles are ignored.
							hasMoreData = String.IsNullOrEmpty(OpfPath);
						}
					}
					if (String.IsNullOrEmpty(OpfPath))
					{
						throw new EpubStructureException("Invalid epub file: unable to find OPF file " + OpfPath);
					}
					parseOpf(p);
					parseToc(p);
				}
				finally
				{
					p.CleanUp();
				}
			}
		}
		/// <summary>
		/// Reads the whole entry into memory, with the size cast to int; returns null when the
		/// entry is missing.
		/// </summary>
		private byte[] GetContent(string path)
		{
			IStorageFile entry = EpubArchive.GetFile(path);
			if (entry == null)
			{
				return null;
			}
			using (var s = entry.OpenRead())
			{
				return new BinaryReader(s).ReadBytes((int)entry.Size);
			}
		}
		/// <summary>
		/// Scans the OPF open tags in one pass, so element order matters: itemref and the toc
		/// lookup need the manifest items parsed first, and guide references resolve through the
		/// spine built before them.
		/// </summary>
		private void parseOpf(HTMLparser parser)
		{
			byte[] data = GetContent(OpfPath);
			if (data == null)
			{
				throw new EpubStructureException("Invalid epub file: OPF file is not present in epub archive: " + OpfPath);
			}

			OpdsDir = Path.GetDirectoryName(OpfPath);
			OpdsDir = OpdsDir.Replace('\\', '/');

			parser.Init(data);
			HTMLchunk chunk = null;
			string nsPrefix = String.Empty;


			while ((chunk = parser.ParseNext()) != null)
			{
				if (chunk.oType == HTMLchunkType.OPENTAG)
				{
					// Any tag containing "package" counts; its prefix, e.g. "opf:", is stripped
					// from every later tag name, so "opf:item" becomes "item".
					if (chunk.sTag.Contains("package"))
					{
						packageChunk = (HTMLchunk)chunk.Clone();
						if (chunk.sTag.Contains(":"))
						{
							nsPrefix = chunk.sTag.Substring(0, chunk.sTag.IndexOf(':') + 1);
						}
						if (String.IsNullOrEmpty(chunk.GetAttributeValue("version")))
						{
							FireParserWarning("WARN: file does not specify epub version");
						}
					}

					string tag = chunk.sTag;
					// Without a prefix from the package tag, the name is taken without its
					// namespace.
					if (!String.IsNullOrEmpty(nsPrefix))
					{
						tag = chunk.sTag.Replace(nsPrefix, String.Empty);
					}
					else
					{
						tag = chunk.GetNameWithoutNamespace();
					}
					switch (tag)
					{
						case "metadata":
							Meta = new Metadata(parser, nsPrefix);
							if (packageChunk != null)
							{
								Meta.Version = packageChunk.GetAttributeValue("version");
							}
							break;
						case "item":
							ContentItem newItem = new ContentItem(OpdsDir, chunk);
							IStorageFile itemData = EpubArchive.GetFile(newItem.ArchivePath);
							// A manifest entry whose file is absent is skipped, so itemrefs to it
							// become missing spine ids.
							if (itemData == null)
							{
								FireParserWarning("WARN: file " + newItem.ArchivePath + " is listed in manifest but was not found in epub archive");
								break;
							}
							if (IsStrict)
							{
								// In strict mode a second manifest entry that resolves to an
								// existing item is dropped.
								if (FindByRelativePath(null, OpdsDir + "/" + newItem.Href) != null)
								{
									FireParserWarning("WARN: duplicate reference to " + newItem.ArchivePath + " in OPF file");
									break;
								}
							}

							newItem.Size = itemData.Size;
							// A repeated id replaces the earlier item.
							allItems[newItem.Id] = newItem;
							archivePathMap[newItem.ArchivePath] = newItem;
							break;
						case "spine":
							string tocId = chunk.GetAttributeValue("toc");
							if (!String.IsNullOrEmpty(tocId))
							{
								if (allItems.ContainsKey(tocId))
								{
									Toc = allItems[tocId];
									break;
								}
								// Throws even in non-strict mode when the toc id names no stored
								// manifest item.
								throw new EpubStructureException("Invalid epub spine: manifest does not contain toc or toc was not found in epub; toc id=" + tocId);
							}
							else if (IsStrict)
							{
								throw new EpubStructureException("Invalid epub spine: empty toc id");
							}
							break;
						case "itemref":
							string itemRef = chunk.GetAttributeValue("idref");
							if (String.IsNullOrEmpty(itemRef))
							{
								FireParserWarning("WARN: empty id in spine");
								break;
							}

							if (!allItems.ContainsKey(itemRef))
							{
								FireParserWarning(string.Format("WARN: spine contains reference to file which was not found in epub or is not present in manifest: {0}", itemRef));
								if (!IsStrict)
								{
									missingSpineIds[itemRef] = spineItems.Count;
								}
								break;
							}
							ContentItem file = allItems[itemRef];
							spineItems.Add(file);
							break;
						// GuideItem throws EpubStructureException for unusable entries, and a
						// second entry of the same known type also throws; both become warnings
						// and the entry is skipped.
						case "reference":
							try
							{
								GuideItem item = new GuideItem(this, chunk);
								if (item.Type == GuideItemType.COVER)
								{
									Cover = item.Content;
								}
								if (item.Type == GuideItemType.TEXT)
								{
									textContent.Add(item.Content);
								}
								else if (item.Type != GuideItemType.UNKNOWN)
								{
									if (knownGuideItems.ContainsKey(item.Type))
									{
										throw new EpubStructureException("duplicate guide entry: " + item.TypeName);
									}
									knownGuideItems.Add(item.Type, item);
								}
								guideItems.Add(item);
							}
							catch (EpubStructureException ese)
							{
								FireParserWarning(ese.Message);
							}
							break;
					}
				}
			}
			if (packageChunk == null)
			{
				throw new EpubStructureException("package node not found");
			}
			if (allItems.Count == 0)
			{
				throw new EpubStructureException("no content items");
			}
			if (spineItems.Count == 0)
			{
				throw new EpubStructureException("empty spine");
			}
			// Cover fallback order: the guide entry, then the first manifest id starting with
			// "cover" (case-insensitive), then Meta.Cover resolved against OpdsDir.
			if (Cover == null)
			{
				//no cover in the guide but maybe we can find cover candidate in the manifest?
				foreach (var item in allItems)
				{
					if (item.Value.Id.StartsWith("cover", StringComparison.OrdinalIgnoreCase))
					{
						Cover = item.Value;
						break;
					}
				}
				if (Cover != null)
				{
					return;
				}
				if (Meta == null || string.IsNullOrEmpty(Meta.Cover))
				{
					return;
				}
				Cover = FindByRelativePath(OpdsDir, Meta.Cover);
			}
		}

		private void parseToc(HTMLparser parser)
		{
			if (Toc == null)
			{
				if (IsStrict)
				{
					throw new EpubStructureException("TOC not defined");
				}
				FireParserWarning("TOC not defined");
				return;
			}
			byte[] data = GetContent(Toc.ArchivePath);
			if (data == null)
			{
				throw new EpubStructureException("TOC file is not present in epub: " + Toc.Href);
			}

			// The TOC bytes are decoded as UTF-8 first and decoded again as UTF-16 only if UTF-8
			// gives no nav points.
			parseTocWithEncoding(System.Text.Encoding.UTF8, parser, data);
			if (navPoints.Count == 0)
			{
				parseTocWithEncoding(System.Text.Encoding.Unicode, parser, data);
			}
			if (navPoints.Count == 0)
			{
				if (IsStrict)
				{
					throw new EpubStructureException("Empty TOC");
				}
				FireParserWarning("TOC is empty");
				// The synthetic entry points at the first spine item, which exists because
				// parseOpf rejects an empty spine.
				navPoints.Add(new TocItem
				{
					Content = spineItems[0],
					PlayOrder = 1,
					Text = (Meta != null && !string.IsNullOrEmpty(Meta.Title)) ? Meta.Title : "Start"
				});
			}
			foreach (var item in navPoints)
			{
				// Every nav point must target a spine item; this throws in both modes.
				if (!spineItems.Contains(item.Content))
				{
					throw new EpubStructureException(string.Format("item id={0} zipPath={1} is listed in ncx but not in spine", item.Content.Id, item.Content.ArchivePath));
				}
			}

			// After sorting, play orders are made strictly increasing, e.g. 1,1,3,3 become
			// 1,2,3,4, which makes them unique for Serialize.
			navPoints.Sort(new NavPointComparator());
			int playOrder = navPoints[0].PlayOrder;
			for (int i = 1, len = navPoints.Count; i < len; i++)
			{
				if (navPoints[i].PlayOrder <= playOrder)
				{
					navPoints[i].PlayOrder = playOrder + 1;
				}

				playOrder = navPoints[i].PlayOrder;
			}
		}

		private void parseTocWithEncoding(Encoding e, HTMLparser parser, byte[] data)
		{
			parser.Init(e.GetString(data, 0, data.Length));
			HTMLchunk chunk = null;
			int ncxIdx = 0;
			while ((chunk = parser.ParseNext()) != null)
			{
				// Each navpoint open tag the loop receives becomes a root and is flattened with
				// its Children; the TocItem constructor also receives the parser.
				if (chunk.oType == HTMLchunkType.OPENTAG && chunk.sTag.Equals("navpoint"))
				{
					try
					{
						TocItem item = new TocItem(this, chunk, parser, navPoints.Count > 0);
						topLevelNavPoints.Add(item);
						FlatenNcx(item, ref ncxIdx);
					}
					catch (ExternalNavPointReferenceException e1)
					{
						if (IsStrict)
						{
							throw new EpubStructureException("invalid toc", e1);
						}
						FireParserWarning(string.Format("WARN: found external reference in toc, ignoring: {0}", e1.ReferencedUrl));

					}
					catch (MissingNavPointItemException e2)
					{
						if (IsStrict)
						{
							throw new EpubStructureException("invalid toc", e2);
						}
						FireParserWarning(string.Format("WARN: file referenced in toc not found: {0}", e2.MissingPath));
					}
				}
			}
		}

		/// <summary>
		/// Numbers nodes depth-first with a counter shared across roots: root A with children B and
		/// C gets A=0, B=1, C=2.
		/// </summary>
		protected void FlatenNcx(TocItem top, ref int ncxIdx)
		{
			top.NcxFileOrder = ncxIdx++;
			navPoints.Add(top);
			foreach (var child in top.Children)
			{
				FlatenNcx(child, ref ncxIdx);
			}
		}

		class NavPointComparator : IComparer<TocItem>
		{
			#region IComparer<TocItem> Members

			/// <summary>
			/// Equal play orders keep their document order.
			/// </summary>
			public int Compare(TocItem x, TocItem y)
			{
				int diff = x.PlayOrder.CompareTo(y.PlayOrder);
				if (diff != 0)
				{
					return diff;
				}
				return x.NcxFileOrder.CompareTo(y.NcxFileOrder);
			}

			#endregion
		}

		#region warning events

		public event Action<string> OnParserWarning;

		protected internal void FireParserWarning(string msg)
		{
			// The local copy keeps a concurrent unsubscribe from leaving a null delegate between
			// the check and the call.
			var ev = OnParserWarning;
			if (ev != null)
				ev(msg);
		}


		/// <summary>
		/// Only detaches warning handlers; the archive is left open.
		/// </summary>
		public void Dispose()
		{
			OnParserWarning = null;
		}

		#endregion

		/// <summary>
		/// The field order must match Deserialize exactly. Cross-references are written as content
		/// ids, and top-level nav points as their play orders, which are unique after parseToc.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(allItems.Count);
			foreach (KeyValuePair<string, ContentItem> e in allItems)
			{
				e.Value.Serialize(writer);
			}
			SerializerUtil.Serialize(writer, Cover != null ? Cover.Id : null);
			writer.Write(generatedContentCount);
			writer.Write(guideItems.Count);
			foreach (var g in guideItems)
			{
				g.Serialize(writer);
			}
			writer.Write(knownGuideItems.Count);
			foreach (var kv in knownGuideItems)
			{
				writer.Write((int)kv.Key);
				SerializerUtil.Serialize(writer, kv.Value.Content.Id);
			}
			if (Meta == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				Meta.Serialize(writer);
			}
			writer.Write(missingSpineIds.Count);
			foreach (var kv in missingSpineIds)
			{
				SerializerUtil.Serialize(writer, kv.Key);
				writer.Write(kv.Value);
			}

			writer.Write(navPoints.Count);
			foreach (var k in navPoints)
			{
				k.Serialize(writer);
			}

			writer.Write(textContent.Count);
			foreach (var c in textContent)
			{
				SerializerUtil.Serialize(writer, c.Id);
			}
			writer.Write(spineItems.Count);
			foreach (var k in spineItems)
			{
				SerializerUtil.Serialize(writer, k.Id);
			}
			writer.Write(topLevelNavPoints.Count);
			foreach (var n in topLevelNavPoints)
			{
				writer.Write(n.PlayOrder);
			}

			SerializerUtil.Serialize(writer, OpdsDir);
			SerializerUtil.Serialize(writer, OpfPath);
		}


		/// <summary>
		/// Reads fields in Serialize's order into empty collections; an id missing from allItems
		/// throws KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public void Deserialize(BinaryReader reader)
		{
			int mapDataCount = reader.ReadInt32();
			for (int mapDataIdx = 0; mapDataIdx < mapDataCount; mapDataIdx++)
			{
				var item = new ContentItem(reader);
				allItems[item.Id] = item;
				archivePathMap[item.ArchivePath] = item;
			}
			string itemId = SerializerUtil.DeserializeString(reader);
			if (!String.IsNullOrEmpty(itemId))
			{
				Cover = allItems[itemId];
			}
			generatedContentCount = reader.ReadInt32();
			mapDataCount = reader.ReadInt32();
			for (int guideIdx = 0; guideIdx < mapDataCount; guideIdx++)
			{
				guideItems.Add(new GuideItem(reader, allItems));
			}
			mapDataCount = reader.ReadInt32();
			for (int guideIdx = 0; guideIdx < mapDataCount; guideIdx++)
			{
				GuideItemType type = (GuideItemType)reader.ReadInt32();
				itemId = SerializerUtil.DeserializeString(reader);
				knownGuideItems[type] = guideItems.Single(g => g.Content.Id == itemId);
			}
			if (reader.ReadBoolean())
			{
				Meta = new Metadata(reader);
			}
			mapDataCount = reader.ReadInt32();
			for (int missingSpineIdIdx = 0; missingSpineIdIdx < mapDataCount; missingSpineIdIdx++)
			{
				itemId = SerializerUtil.DeserializeString(reader);
				int value = reader.ReadInt32();
				missingSpineIds[itemId] = value;
			}

			mapDataCount = reader.ReadInt32();
			for (int npoIdx = 0; npoIdx < mapDataCount; npoIdx++)
			{
				TocItem item = new TocItem(reader, allItems);
				navPoints.Add(item);
			}
			// Runs as a second pass, after every nav point exists, so references between them can
			// be resolved.
			foreach (var navPoint in navPoints)
			{
				navPoint.SetupReferencesAfterDeserialization(navPoints);
			}
			mapDataCount = reader.ReadInt32();
			for (int textIdx = 0; textIdx < mapDataCount; textIdx++)
			{
				string id = SerializerUtil.DeserializeString(reader);
				textContent.Add(allItems[id]);
			}
			mapDataCount = reader.ReadInt32();
			for (int spineIdx = 0; spineIdx < mapDataCount; spineIdx++)
			{
				itemId = SerializerUtil.DeserializeString(reader);
				spineItems.Add(allItems[itemId]);
			}
			mapDataCount = reader.ReadInt32();
			for (int topNpIdx = 0; topNpIdx < mapDataCount; topNpIdx++)
			{
				int order = reader.ReadInt32();
				TocItem item = navPoints.Single(n => n.PlayOrder == order);
				topLevelNavPoints.Add(item);
			}
			// Null strings become empty so later path combining has a value.
			OpdsDir = SerializerUtil.DeserializeString(reader) ?? string.Empty;
			OpfPath = SerializerUtil.DeserializeString(reader) ?? string.Empty;
		}
	}

	public class ExternalNavPointReferenceException : EpubStructureException
	{
		/// <summary>
		/// Set from the constructor argument; parseTocWithEncoding puts it in its warning.
		/// </summary>
		public string ReferencedUrl { get; private set; }

		internal ExternalNavPointReferenceException(string to) : base(string.Format("External references are not supported in toc: {0}", to))
		{
			ReferencedUrl = to;
		}
	}

	public class MissingNavPointItemException : EpubStructureException
	{
		/// <summary>
		/// Set from the constructor argument; parseTocWithEncoding puts it in its warning.
		/// </summary>
		public string MissingPath { get; private set; }

		internal MissingNavPointItemException(string src) : base(string.Format("item {0} referenced in toc is missing", src))
		{
			MissingPath = src;
		}
	}
}
