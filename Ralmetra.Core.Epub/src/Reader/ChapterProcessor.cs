/*
 * Turns the raw XHTML of an EPUB chapter into paginated HTML for an in-browser reader, and keeps
 * the view settings that shape that HTML. Process looks for a result first in a weak-reference
 * memory cache, then in the persisted disk cache, and otherwise runs WrapHtml. WrapHtml walks the
 * parser's chunks once, inlines stylesheets, scripts and images, wraps every word in an element
 * tagged with its source byte offset, and cuts the body into chunks; a fresh result is then
 * written to disk on a thread-pool thread. The current HtmlWrapperConfig is read and replaced
 * under one lock, and each change raises OnConfigurationChanged. InlinePaginationHeader and
 * InlineHead build the page header (viewport, CSS, script globals) from that configuration, while
 * subclasses supply the image decoder, optional image optimisation and the default configuration.
 */
namespace Ralmetra.Core.Epub.Reader
{
    using Ralmetra.Core.Epub.Reader.Container;
    using Ralmetra.Core.Epub.Reader.Fonts;
    using Ralmetra.Core.Utils;
    using Majestic12;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// T is the decoded image type returned by Decoder and handed to OptimizeImage; it stays
    /// default(T) whenever an image size can be read without a full decode.
    /// </summary>
    public abstract class ChapterProcessor<T> : IChapterHtmlWrapper, IDisposable
    {
        /// <summary>
        /// [ThreadStatic] gives each thread its own parser field, and a static field initializer
        /// would only run on the first thread, so ParserInstance creates and configures the parser
        /// lazily on each thread that asks for it.
        /// </summary>
        [ThreadStatic]
        private static HTMLparser parserSingleton;
        private static readonly object parserLock = new object();
        /// <summary>
        /// Trimmed from both ends of a text chunk in SplitText; U+00A0 is included so leading or
        /// trailing no-break spaces do not become part of the first or last word.
        /// </summary>
        private static readonly char[] TrimChars = { ' ', '\t', '\n', '\r', '\u00A0' };
        /// <summary>
        /// The only characters that end a word in SplitText are a space and U+00A0; a tab or
        /// newline inside text stays part of the surrounding word.
        /// </summary>
        private static readonly char[] WhiteSpaceChars = new char[] { ' ', '\u00A0' };
        /// <summary>
        /// One-character scratch array so Encoding.GetByteCount can measure the encoded length of a
        /// single char while SplitText advances its byte offset.
        /// </summary>
        private static readonly char[] WordPosBuffer = new char[1];
        /// <summary>
        /// Matches class selectors such as ".note" or ".-x1": the character after the dot (and
        /// optional dash) must be a letter or underscore, so ".5em" is not matched.
        /// GetAllCssClassNames stores each hit without its dot.
        /// </summary>
        private static readonly Regex CssClassRegex = new Regex(@"\.-?[_a-zA-Z]+[_a-zA-Z0-9-]*");
        /// <summary>
        /// Matches one background or background-color declaration through its terminating ";" or
        /// "}", e.g. "background-color: #fff;" in "p{background-color: #fff;color:red}", which
        /// Replace then removes entirely.
        /// </summary>
        private static readonly Regex backgroundRegex = new Regex(@"background(\-color)?\s*:\s*[^;}]+(;|})");
        /// <summary>
        /// Only tested for a match in ClearSideMargins: the body margin rewrite runs only when the
        /// head text contains a style element.
        /// </summary>
        private static readonly Regex _headStyleRegEx = new Regex(@"<(\s)*style[^>]*>(?<style_content>[^<]*)");
        /// <summary>
        /// Captures the declarations between the braces of the first "body {...}" rule as the group
        /// body_content.
        /// </summary>
        private static readonly Regex _bodyStyleRegex = new Regex(@"body(\s)*{(?<body_content>[^}]*)}");
        /// <summary>
        /// Captures margin-left or margin-right as side and its value up to the next ";" or "}";
        /// ClearSideMargins rewrites each match to zero.
        /// </summary>
        private static readonly Regex _bodyStyleSideMarginRegex = new Regex(@"margin-(?<side>(left|right))[^\:]*[:](?<value>[^;}]*)");
        /// <summary>
        /// Fonts registered through AddCustomFont; AppendPaginationCss writes their declarations
        /// and maps a configured face name to the registered family.
        /// </summary>
        private readonly CustomFontRepo customFonts = new CustomFontRepo();
        /// <summary>
        /// Guards config: every read or replacement of the current configuration takes this lock,
        /// including the snapshot at the start of WrapHtml.
        /// </summary>
        private readonly object sync = new object();
        protected EpubContainer epub;
        protected PersistentChapterCache hardCache;
        protected IEpubColorConfig epubColors;
        protected IStaticResourcesProvider resProvider;
        protected IMD5HashCalculator hashCalc;
        /// <summary>
        /// Results keyed by chapter ZipPath and held weakly, so the garbage collector may reclaim a
        /// chapter that nothing else references; Process locks this dictionary for its whole run.
        /// </summary>
        private Dictionary<string, WeakReference> processedCache = new Dictionary<string, WeakReference>();
        private bool stripContentBeforeHtmlStart;
        private bool omitShyEntities;
        /// <summary>
        /// Soft chunk limit, in characters of raw body markup: once it is exceeded, the next
        /// closing p or div ends the current chunk, e.g. 33000 characters followed by "&lt;/p&gt;"
        /// causes a split.
        /// </summary>
        private int maxHtmlSizeInSingleChunk = 32 * 1024;
        /// <summary>
        /// Hard limit on the output builder: once it holds more than 1 MiB characters, any closing
        /// tag in the body ends the chunk, whatever its name.
        /// </summary>
        private int maxTotalChunkLen = 1 * 1024 * 1024;
        /// <summary>
        /// Cover page and cover image found by LocateCover; read only when HackCoverFile is set.
        /// </summary>
        private ContentItem coverHtml;
        private ContentItem coverImage;
        private bool coverHtmlFound = false;
        private HtmlWrapperConfig config;
        /// <summary>
        /// Background loader that fills in the HTML of the remaining persisted chunks after the
        /// chunk holding the reading position has been loaded synchronously.
        /// </summary>
        private PeristedChunkLoadQueue cacheLoadQueue;
        /// <summary>
        /// Reused across SplitText calls to avoid allocations: lastWordBuilder collects the raw
        /// characters of the current word, shyWordBuilder the encoded text of a chunk's last word
        /// while soft hyphens are tracked.
        /// </summary>
        private StringBuilder lastWordBuilder = new StringBuilder(32);
        private StringBuilder shyWordBuilder = new StringBuilder(32);
        /// <summary>
        /// Encoded text of the last word of the most recent text chunk when it contains a soft
        /// hyphen, plus its start index in the output builder; FixLastShyWord uses both at the next
        /// closing p or div, and any opening tag clears them.
        /// </summary>
        private string lastShyWord;
        private int lastShyWordIndex = 0;
        /// <summary>
        /// Fitted height in pixels of the last image InlineImage wrote; WrapHtml adds it to the
        /// current chunk's inline content height.
        /// </summary>
        private int lastImageHeight = 0;

        /// <summary>
        /// Only resProvider and hashCalc are checked for null; epub is dereferenced when the disk
        /// cache is built, and a null colors means the book has no custom colours.
        /// </summary>
        public ChapterProcessor(EpubContainer epub, IEpubColorConfig colors, IStaticResourcesProvider resProvider,
            IMD5HashCalculator hashCalc)
        {
            if (resProvider == null)
            {
                throw new ArgumentNullException("resProvider");
            }
            if (hashCalc == null)
            {
                throw new ArgumentNullException("hashCalc");
            }
            this.epub = epub;
            this.resProvider = resProvider;
            this.hashCalc = hashCalc;
            // Both the chunk load queue and the disk cache are handed this processor.
            this.cacheLoadQueue = new PeristedChunkLoadQueue(this);
            this.hardCache = new PersistentChapterCache(this, this.epub, this.epub.Issue, hashCalc);
            this.UseFileCache = true;
            this.epubColors = colors;
            // Background removal starts from the colour scheme alone; the Configure call at the
            // end recomputes it with night mode included.
            this.CssOptions = new CssParserOptions()
            {
                RemoveBackgroundRules = (this.epubColors != null && !this.epubColors.UseDefault)
            };
            this.RemoveNewLines = false;
            this.EncodeNonAscii = true;
            this.UseCssFixedWorkaround = true;
            this.MatchDeviceDpi = false;
            this.OptimizeMemory = true;
            this.MaxInlinedImages = 3;
            this.MaxImagesLoadedInBrowser = 3;
            this.EnableMemoryCache = true;
            this.CompressEmptyDivs = true;
            this.IgnoredInvalidTagClosures = true;
            // Installs the default configuration. CreateDefaultConfig is abstract and runs here
            // inside the base constructor, so an override executes before the subclass constructor
            // body and cannot depend on fields set there. Because no configuration existed yet,
            // the event fires with ConfigChageType.None.
            this.Configure(null);
        }

        /// <summary>
        /// Used only for a full decode when an image's size cannot be read from its header bytes;
        /// the decoded value is what reaches OptimizeImage.
        /// </summary>
        protected abstract IImageBoundDecoder<T> Decoder { get; }

        /// <summary>
        /// When true, every CR, LF or CRLF in a parser chunk becomes a single space before the
        /// chunk is handled.
        /// </summary>
        public bool RemoveNewLines { get; set; }

        /// <summary>
        /// When true, SplitText writes every character above 127 as a numeric entity and a U+00A0
        /// separator as &amp;nbsp;.
        /// </summary>
        public bool EncodeNonAscii { get; set; }

        public bool UseCssFixedWorkaround { get; set; }

        public bool MatchDeviceDpi { get; set; }

        public bool UseFileCache { get; set; }
        public bool DontOptimizePng { get; set; }
        /// <summary>
        /// When true, the body tag's class and style are not copied onto the chapter; the forced
        /// zero margin and padding are still appended to BodyStyle.
        /// </summary>
        public bool IgnoreBodyStyle { get; set; }
        /// <summary>
        /// When true, the chapter found to be the cover page is replaced by the resource provider's
        /// default cover markup pointing at the cover image.
        /// </summary>
        public bool HackCoverFile { get; set; }
        public CssParserOptions CssOptions { get; private set; }

        /// <summary>
        /// Selects the word wrapper element: the short "w" element when true, "span" otherwise;
        /// with one wrapper per word this shrinks the output noticeably.
        /// </summary>
        public bool OptimizeMemory { get; set; }

        /// <summary>
        /// Per-chapter count of images embedded as base64. The counter includes images that failed
        /// to load, so with 3 the fourth image tag gets the placeholder image and a lazy-image
        /// attribute.
        /// </summary>
        public int MaxInlinedImages { get; set; }

        /// <summary>
        /// Written to the paging script as maxLoadedImages, raised to 1 when set lower.
        /// </summary>
        public int MaxImagesLoadedInBrowser { get; set; }

        /// <summary>
        /// When true, a chapter returned from the memory cache is reprocessed before being
        /// returned.
        /// </summary>
        public bool ReprocessOnChapterLoad { get; set; }

        public bool EnableMemoryCache { get; set; }

        /// <summary>
        /// When true, consecutive empty divs with identical markup collapse into the first one.
        /// </summary>
        public bool CompressEmptyDivs { get; set; }

        /// <summary>
        /// Decides what CloseLastTag does when a closing tag arrives with no open tag recorded: it
        /// is ignored when true, and InvalidEpubException is thrown otherwise.
        /// </summary>
        public bool IgnoredInvalidTagClosures { get; set; }

        public bool OmitShyEntities
        {
            get
            {
                return omitShyEntities;
            }
        }

        public bool StripContentBeforeHtmlStart
        {
            get
            {
                return stripContentBeforeHtmlStart;
            }
        }

        public void AddCustomFont(AbstractCustomFont font)
        {
            this.customFonts.AddFont(font);
        }

        /// <summary>
        /// Returns the registered font's family for a face name, or null when no custom font has
        /// that name.
        /// </summary>
        public string GetFontFamily(string name)
        {
            AbstractCustomFont font = this.customFonts.GetFontByName(name);
            if (font == null)
            {
                return null;
            }
            return font.FontFamily;
        }

        /// <summary>
        /// Runs the cover search only once per processor; coverHtmlFound is set even when nothing
        /// was found, so a missing cover is not searched for again.
        /// </summary>
        private void LocateCover()
        {
            if (coverHtmlFound)
            {
                return;
            }

            CoverFinder finder = epub.CreateCoverRetriever();
            coverHtml = finder.FindCoverHtml(out coverImage);
            coverHtmlFound = true;
        }

        public event Action<ConfigChangedEventArgs> OnConfigurationChanged;

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null to invoke.
        /// </summary>
        private void FireConfigChangedEvent(ConfigChageType type)
        {
            Action<ConfigChangedEventArgs> del = OnConfigurationChanged;
            if (del != null)
            {
                ConfigChangedEventArgs eventArgs = new ConfigChangedEventArgs() { Type = type };
                del(eventArgs);
            }
        }

        public int EffectiveContentWidth
        {
            get
            {
                lock (sync)
                {
                    HtmlWrapperConfig cfg = this.CurrentConfig;
                    return GetEffectiveWidth(cfg);
                }
            }
        }

        /// <summary>
        /// Page width minus both side margins, e.g. PageWidth 600 and SideMargin 20 give 560.
        /// </summary>
        public int GetEffectiveWidth(HtmlWrapperConfig cfg)
        {
            return cfg.PageWidth - (2 * cfg.SideMargin);
        }

        public int EffectiveContentHeight
        {
            get
            {
                lock (sync)
                {
                    HtmlWrapperConfig cfg = this.CurrentConfig;
                    return GetEffectiveHeight(cfg);
                }
            }
        }

        /// <summary>
        /// Whole page height; the top and bottom margins are subtracted only where images are
        /// fitted, as this height minus twice TopBottomMargin.
        /// </summary>
        public int GetEffectiveHeight(HtmlWrapperConfig cfg)
        {
            return cfg.PageHeight;
        }

        /// <summary>
        /// Creates the default configuration on first read if none exists yet, under the same lock
        /// that Configure uses.
        /// </summary>
        public HtmlWrapperConfig CurrentConfig
        {
            get
            {
                lock (sync)
                {
                    if (this.config == null)
                    {
                        this.config = CreateDefaultConfig();
                    }
                    return this.config;
                }
            }
        }

        public abstract HtmlWrapperConfig CreateDefaultConfig();

        /// <summary>
        /// A null argument means the defaults. An equal configuration returns without an event;
        /// otherwise each differing group sets one flag, e.g. a new FontSize plus a new Align
        /// yields Font | Align. Flags are computed only against an existing configuration, so the
        /// first one fires None.
        /// </summary>
        public void Configure(HtmlWrapperConfig cfg)
        {
            lock (sync)
            {
                HtmlWrapperConfig newConfig = cfg == null ? CreateDefaultConfig() : cfg;
                if (newConfig.Equals(this.config))
                {
                    return;
                }

                ConfigChageType changed = ConfigChageType.None;
                if (this.config != null)
                {
                    if (this.config.NightMode != newConfig.NightMode)
                    {
                        changed |= ConfigChageType.NightMode;
                    }
                    if (this.config.NightModeBackground != newConfig.NightModeBackground ||
                        this.config.NightModeForeground != newConfig.NightModeForeground ||
                        this.config.HighlightColor != newConfig.HighlightColor ||
                        this.config.UseDefaultColors != newConfig.UseDefaultColors)
                    {
                        changed |= ConfigChageType.Colors;
                    }
                    if (this.config.FontFace != newConfig.FontFace ||
                        this.config.FontSize != newConfig.FontSize ||
                        this.config.FontBold != newConfig.FontBold)
                    {
                        changed |= ConfigChageType.Font;
                    }
                    if (this.config.PageHeight != newConfig.PageHeight ||
                        this.config.PageWidth != newConfig.PageWidth)
                    {
                        changed |= ConfigChageType.ScreenSize;
                    }
                    if (this.config.SideMargin != newConfig.SideMargin)
                    {
                        changed |= ConfigChageType.SideMargins;
                    }
                    if (this.config.TopBottomMargin != newConfig.TopBottomMargin)
                    {
                        changed |= ConfigChageType.TopBottomMargins;
                    }
                    if (this.config.Align != newConfig.Align)
                    {
                        changed |= ConfigChageType.Align;
                    }
                    if (this.config.LineSpacing != newConfig.LineSpacing)
                    {
                        changed |= ConfigChageType.LineSpacing;
                    }
                }
                this.config = newConfig;
                // Background rules are stripped from inlined CSS in night mode or when the book
                // uses non-default colours.
                this.CssOptions.RemoveBackgroundRules = this.config.NightMode ||
                    (this.epubColors != null && !this.epubColors.UseDefault);
                this.FireConfigChangedEvent(changed);
            }
        }

        /// <summary>
        /// Changes the current configuration object in place rather than replacing it, so an
        /// HtmlWrapperConfig instance previously passed to Configure sees the new size too. Returns
        /// false without an event when the size is unchanged.
        /// </summary>
        public virtual bool UpdateScreenSize(int w, int h)
        {
            lock (sync)
            {
                if (this.config == null)
                {
                    this.config = CreateDefaultConfig();
                }

                if (w == config.PageWidth && h == config.PageHeight)
                {
                    return false;
                }

                this.config.PageHeight = h;
                this.config.PageWidth = w;
                this.FireConfigChangedEvent(ConfigChageType.ScreenSize);
                return true;
            }
        }

        /// <summary>
        /// Same in-place update as UpdateScreenSize for face, size and bold; returns true only when
        /// at least one of the three changed and the Font event fired.
        /// </summary>
        public bool UpdateFont(int size, string name, bool bold)
        {
            lock (sync)
            {
                if (this.config == null)
                {
                    this.config = CreateDefaultConfig();
                }

                if (this.config.FontFace == name && this.config.FontSize == size && this.config.FontBold == bold)
                {
                    return false;
                }

                this.config.FontSize = size;
                this.config.FontFace = name;
                this.config.FontBold = bold;
                this.FireConfigChangedEvent(ConfigChageType.Font);
                return true;
            }
        }

        /// <summary>
        /// Besides flipping NightMode, recomputes background rule removal so CSS inlined afterwards
        /// follows the new mode.
        /// </summary>
        public virtual bool UpdateNightMode(bool night)
        {
            lock (sync)
            {
                if (this.config == null)
                {
                    this.config = CreateDefaultConfig();
                }

                if (night == this.config.NightMode)
                {
                    return false;
                }

                this.config.NightMode = night;
                this.CssOptions.RemoveBackgroundRules = this.config.NightMode ||
                    (this.epubColors != null && !this.epubColors.UseDefault);
                this.FireConfigChangedEvent(ConfigChageType.NightMode);
                return true;
            }
        }

        /// <summary>
        /// Virtual hook returning the chapter's raw markup; subclasses may override how the content
        /// is obtained.
        /// </summary>
        protected virtual string GetChapterContent(Chapter c)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            string ret = c.GetRawContent();
            stopwatch.Stop();
            return ret;
        }

        /// <summary>
        /// Tries three sources in order: memory cache, disk cache, then a full parse. The whole
        /// method holds the processedCache lock, so concurrent Process calls on one processor run
        /// one at a time. initPos matters only for a disk hit, where it picks the chunk that is
        /// loaded first.
        /// </summary>
        public ProcessedChapter Process(Chapter c, int initPos)
        {
            lock (this.processedCache)
            {
                if (this.EnableMemoryCache && this.processedCache.ContainsKey(c.ZipPath))
                {
                    WeakReference reference = this.processedCache[c.ZipPath];
                    // The target can be collected between IsAlive and Target, so the null check on
                    // the result is still needed.
                    if (reference.IsAlive)
                    {
                        ProcessedChapter ret = (ProcessedChapter)reference.Target;
                        if (ret != null)
                        {
                            if (this.ReprocessOnChapterLoad)
                            {
                                HtmlWrapperConfig viewConfiguration = null;
                                lock (this.sync)
                                {
                                    viewConfiguration = this.config;
                                }
                                this.GetEffectiveHeight(viewConfiguration);
                                this.GetEffectiveWidth(viewConfiguration);

                                ret.Reprocess();
                            }
                            return ret;
                        }
                    }
                }

                // A disk hit that fails to load returns null and falls through to a fresh parse.
                if (UseFileCache && hardCache.IsProcessedChapterCached(c))
                {
                    ProcessedChapter retProcessed = TryLoadFromCache(c, initPos, false);
                    if (retProcessed != null)
                    {
                        return retProcessed;
                    }
                }

                string original = GetChapterContent(c);
                ProcessedChapter ret2 = WrapHtml(c, original, false, false);
                if (EnableMemoryCache)
                {
                    // Stored only weakly; the caller's reference is what keeps the chapter alive.
                    processedCache[c.ZipPath] = new WeakReference(ret2);
                }

                if (UseFileCache)
                {
                    // async cache chapter on hard drive
                    object[] args = new object[] { c, ret2 };
                    // The disk write happens on a thread-pool thread and Process returns without
                    // waiting; both values travel in one object array because the callback takes a
                    // single argument.
                    ThreadPool.QueueUserWorkItem(CacheOnHd, args);
                }
                return ret2;
            }
        }

        /// <summary>
        /// Trys to load chapter from cache.
        /// </summary>
        /// <param name="c">The chapter to load.</param>
        /// <param name="initPos">The input position within chapter.</param>
        /// <param name="chapterOnly">Only load the chapter and do not create the parsed chapter.</param>
        /// <returns>Either a fully processed chapter or only the unprocessed chapter html.</returns>
        private ProcessedChapter TryLoadFromCache(Chapter c, int initPos, bool chapterOnly)
        {
            // The raw chapter is read first; with chapterOnly, a result carrying 0 in place of the
            // pagination script length is returned just to signal that the cached chapter was
            // read. Returns inside the try skip the cleanup below; only an exception reaches it,
            // and the chapter's cache is cleared when no processed chapter had been read by then.
            ProcessedChapter processedChapter = null;
            try
            {
                bool success = hardCache.ReadCachedChapter(c);
                if (!success)
                {
                    return null;
                }

                if (chapterOnly)
                {
                    return new ProcessedChapter(this, c, 0);
                }

                processedChapter = hardCache.ReadCachedProcessedChapter(c);
                // A cached chapter laid out for other content dimensions is laid out again around
                // initPos. The HTML of the chunk holding initPos is then loaded synchronously, and
                // the remaining chunks are queued for background loading.
                if (processedChapter != null)
                {
                    if (processedChapter.ProcessedHeight != EffectiveContentHeight ||
                        processedChapter.ProcessedWidth != EffectiveContentWidth)
                    {
                        processedChapter.ReprocessPosition(initPos);
                    }
                    ((PersistedChapterChunk)processedChapter.GetChunkForPosition(initPos)).LoadHtml();

                    cacheLoadQueue.EnqueueLoadAll(processedChapter, initPos);

                    // A chapter loaded from disk also goes into the memory cache.
                    this.processedCache[c.ZipPath] = new WeakReference(processedChapter);
                    return processedChapter;
                }
                return null;
            }
            catch (Exception)
            {
            }

            if (processedChapter == null)
            {
                PersistentChapterCache.ClearChapterCache(c, this.epub.Issue, this.hashCalc);
            }
            return processedChapter;
        }

        /// <summary>
        /// Persists the raw chapter first and the processed result only if that succeeded. A false
        /// from either step becomes an exception, so the same catch clears the chapter's cache, and
        /// no exception leaves the worker thread.
        /// </summary>
        private void CacheOnHd(object o)
        {
            object[] inputs = (object[])o;
            Chapter c = (Chapter)inputs[0];
            ProcessedChapter result = (ProcessedChapter)inputs[1];
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                bool saved = false;

                if (hardCache.CacheChapter(c))
                {
                    saved = hardCache.CacheProcessedChapter(result);
                }
                if (!saved)
                {
                    throw new PersistentCacheException("cache failed, rollback");
                }

                sw.Stop();
            }
            catch (Exception)
            {
                PersistentChapterCache.ClearChapterCache(c, this.epub.Issue, this.hashCalc);
            }
        }

        /// <summary>
        /// Fills in the chapter's head information (scripts, stylesheets, and anchors and links
        /// seen before the head closes) without building body chunks. A cached chapter read from
        /// disk counts as parsed; otherwise WrapHtml runs in head-only, output-free mode and its
        /// result is discarded.
        /// </summary>
        public void ParseHead(Chapter c)
        {
            if (c.HeadIsParsed)
            {
                return;
            }
            if (UseFileCache && TryLoadFromCache(c, 0, true) != null)
            {
                return;
            }
            string orig = GetChapterContent(c);
            WrapHtml(c, orig, true, true);
        }

        /// <summary>
        /// Virtual so subclasses can change the wrapper; the default is a div with id "content",
        /// which AppendPaginationCss targets for padding and fonts.
        /// </summary>
        public virtual string GetContentDivStart()
        {
            return string.Format("<{1} id='{0}'>\r\n", "content", "div");
        }

        /// <summary>
        /// Closes the content div and adds an empty div with id last-page-fix whose height equals
        /// the configured page height.
        /// </summary>
        public string GetContentDivEnd()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("</{0}>", "div");
            sb.AppendFormat("<{0} id='{1}' style='height:{2}px' />", "div", "last-page-fix", CurrentConfig.PageHeight);
            return sb.ToString();
        }

        /// <summary>
        /// Combined length of jQuery and the paging script from the resource provider; it is passed
        /// to each new ProcessedChapter and reserved in WrapHtml's builder.
        /// </summary>
        public int PaginationScriptsLen
        {
            get
            {
                return resProvider.GetJQueryLength() + resProvider.GetPagingScriptLength();
            }
        }

        /// <summary>
        /// Single pass over the parser's chunks into one builder. Markup before the head becomes
        /// ChapterHtmlStart, the head's contents become InlinedHeadContent, and the body is cut
        /// into ProcessedChapterChunk pieces. stopAfterHead ends the loop once the head closes;
        /// parseOnly suppresses the default raw copy of chunks while chapter metadata is still
        /// collected.
        /// </summary>
        private ProcessedChapter WrapHtml(Chapter c, string original, bool stopAfterHead, bool parseOnly)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Stopwatch textStopWatch = new Stopwatch();

            if (HackCoverFile)
            {
                LocateCover();
                if (coverHtml != null && coverImage != null && c.ZipPath == coverHtml.ZipPath)
                {
                    // replace cover html with something that will show the picture
                    string picPath = coverHtml.MakePathRelativeTo(coverImage);
                    // The cover page's own markup is discarded and replaced with the provider's
                    // cover HTML, given the image path relative to the cover page.
                    original = this.resProvider.GetDefaultCoverHtml(picPath);
                }
            }

            // take the current config under the lock
            HtmlWrapperConfig config = null;
            // One snapshot for the whole pass, so a configuration change during parsing does not
            // affect this chapter's layout.
            lock (sync)
            {
                config = this.config;
            }

            ProcessedChapter result = new ProcessedChapter(this, c, this.PaginationScriptsLen);

            int chapterProcessedHeight = GetEffectiveHeight(config);
            int chapterProcessedWidth = GetEffectiveWidth(config);

            // The dimensions are recorded so that a later load can detect a screen or margin
            // change and lay the chapter out again, as TryLoadFromCache does.
            result.UpdateProcessedDimensions(chapterProcessedWidth, chapterProcessedHeight);

            // Reserves room for the scripts plus 8 × 32 KiB of markup, about 256 K characters.
            StringBuilder sb = new StringBuilder(PaginationScriptsLen + 8 * maxHtmlSizeInSingleChunk);

            // The per-thread parser is reused: Init resets it for this chapter's text, and CleanUp
            // after the loop releases it.
            HTMLparser p = ParserInstance;
            p.Init(original);

            //node re- usable objects
            HTMLchunk chunk = null;
            bool bodyFound = false;
            bool cont = true;
            // wordCnt counts wrapped units over the whole chapter and wordCntSinceLastChunk those
            // since the last split; each chunk's WordCountOffset is their difference, e.g. 1200 in
            // total with 300 since the split gives an offset of 900.
            int wordCnt = 0;
            int wordCntSinceLastChunk = 0;
            int imageCount = 0;
            int totalTableCount = 0;
            // divContent, lastDivPos and divStartPos describe the innermost open div: its raw tag,
            // its source offset, and the builder length at which its tag started.
            string divContent = null;
            int lastDivPos = 0;
            int divStartPos = 0;
            // Builder length just past the last div written as empty, its closing tag included;
            // used to judge whether anything has been written since.
            int bodyLen = 0;
            int inlinedImagesLen = 0;
            // While isDivHidden is set nothing is written; divNestLevelForHidden is the depth of
            // the hidden div, so only that div's own closing tag clears the flag.
            bool isDivHidden = false;
            int divNestLevelForHidden = 0;
            int divCount = 0;
            string lastNonEmptyDiv = null;
            // Sum of fitted image heights in pixels for the current chunk; it is divided by
            // PageHeight when the chunk is closed, giving an estimate in pages.
            float inlineContentHeight = 0f;
            // Parallel stacks of body tags still open: their raw HTML, used to reopen them at the
            // start of a new chunk, and their names, used to close them at a split.
            List<string> openedTags = new List<string>();
            List<string> openedTagNames = new List<string>();
            // Source offset of the first opening tag after a split, passed to the following chunk
            // as its start.
            int unmatchedContentLenSinceChunkStart = 0;
            // Set after a split; the next opening tag first writes every still-open tag again into
            // the new chunk, and closing tags that arrive before it are dropped.
            bool fixSvg = false;
            // Content seen since the innermost div opened: a div resets it to 0, any other opening
            // tag sets it to 1, and text adds its length, so 0 at a closing div means the div was
            // empty.
            int unmatchedContentLen = 0;
            // Raw length of body chunks since the last split, compared against
            // maxHtmlSizeInSingleChunk.
            int totalContentLength = 0;
            // Opening and closing markup of the word wrapper; SplitText appends the offset and
            // "'>" to fp_start. Once the head closes, the class is replaced with the chapter's
            // unique class name.
            string fp_start = "<" + (this.OptimizeMemory ? "w" : "span") + " class='lgm-fp' fp='";
            string fp_end = "</" + (this.OptimizeMemory ? "w" : "span") + ">";
            bool isHtmlStartFound = false;
            // The parser is a per-thread static instance, so this loop reads it to the end before
            // CleanUp; processors or a ParseHead running on other threads use their own parser.
            while (cont && (chunk = p.ParseNext()) != null)
            {
                // Default rule: copy the chunk's raw HTML unless in parse-only mode, before the
                // html tag when leading content is stripped, or inside a hidden div; each case
                // below may override it.
                bool appendContent = !parseOnly && (!this.StripContentBeforeHtmlStart || isHtmlStartFound) && !isDivHidden;
                if (this.RemoveNewLines)
                {
                    // CRLF is replaced before lone CR and LF, so one line break becomes exactly
                    // one space.
                    chunk.oHTML = new StringBuilder(chunk.oHTML).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").ToString();
                }
                switch (chunk.oType)
                {
                    case HTMLchunkType.SCRIPT:
                        // Only external scripts are handled here: the file is read and written as
                        // an inline script element, while a script without src keeps the default
                        // copy. The tag is dropped even when inlining fails, and each inlined
                        // script is recorded on the chapter during its first full parse only.
                        string src = chunk.GetParamValue("src");
                        if (!string.IsNullOrEmpty(src))
                        {
                            appendContent = false;
                            src = RemoveQuery(src);
                            if (InlineJavascript(c, src, sb))
                            {
                                if (!c.HeadIsParsed && !stopAfterHead)
                                {
                                    c.scripts.Add(epub.GetItemByRelativePath(c, src));
                                }
                            }
                        }
                        break;

                    case HTMLchunkType.OPENTAG:
                        // Any opening tag cancels the pending soft-hyphen fix, so only a word from
                        // text that no element follows before the closing p or div gets its soft
                        // hyphens removed.
                        lastShyWordIndex = -1;
                        lastShyWord = null;
                        // An element inside a div marks that div as non-empty; a div's own opening
                        // resets this further down.
                        unmatchedContentLen = 1;
                        // svg elements are removed and not pushed on the tag stack; images inside
                        // them reach the img/image case and are written as plain img tags.
                        if (chunk.sTag == "svg")
                        {
                            appendContent = false;
                            break;
                        }
                        string id = chunk.GetParamValue("id");
                        // Every id is registered as an anchor at the tag's source offset, so links
                        // can jump into the chapter.
                        if (!string.IsNullOrEmpty(id))
                        {
                            c.AddAnchor(id, chunk.iChunkOffset);
                        }

                        // First opening tag after a split: the new chunk starts here, and every
                        // tag still open in the source is written again so the chunk has the same
                        // enclosing elements.
                        if (fixSvg)
                        {
                            unmatchedContentLenSinceChunkStart = chunk.iChunkOffset;
                            fixSvg = false;
                            foreach (string b in openedTags)
                            {
                                sb.Append(b);
                            }
                        }

                        // Only non-self-closing tags inside the body go on the stack; head tags
                        // and tags like <br/> are not tracked.
                        bool tagIsNotEmpty = bodyFound && !chunk.IsInstantCloseTag();
                        if (tagIsNotEmpty)
                        {
                            openedTagNames.Add(chunk.sTag);
                            openedTags.Add(chunk.oHTML);
                        }

                        switch (chunk.sTag)
                        {
                            // Reaching the html tag enables output even when content before it is
                            // stripped, and the tag itself is always copied.
                            case "html":
                                isHtmlStartFound = true;
                                appendContent = true;
                                break;
                            // Internal links are collected only on the first parse. The href loses
                            // its query and fragment, e.g. "ch2.xhtml#s1" resolves as "ch2.xhtml",
                            // and each target chapter is added once; the tag itself keeps its
                            // default copy.
                            case "a":
                                if (c.HeadIsParsed)
                                {
                                    break;
                                }

                                string link = chunk.GetParamValue("href");
                                if (string.IsNullOrEmpty(link))
                                {
                                    break;
                                }

                                Chapter internalLink = epub.GetChapterByRelativePath(c, RemoveQuery(link));
                                if (internalLink != null && !c.links.Contains(internalLink))
                                {
                                    c.links.Add(internalLink);
                                }
                                break;
                            // List tags are rebuilt with an fp attribute holding their source
                            // offset and count as one word each; values are re-escaped into single
                            // quotes, e.g. <li class="x"> at offset 1200 becomes <li class='x'
                            // fp='1200'>.
                            case "ul":
                            case "li":
                                appendContent = false;
                                wordCnt += 1;
                                wordCntSinceLastChunk += 1;

                                //dot add extra span here 
                                chunk.AddParam("fp", chunk.iChunkOffset.ToString());
                                sb.AppendFormat("<{0}", chunk.sTag);
                                for (int i = 0; i < chunk.iParams; i++)
                                {
                                    sb.AppendFormat(" {0}='{1}'", chunk.sParams[i], EncodeAttributeValue(chunk.sValues[i]));
                                }
                                if (chunk.IsInstantCloseTag())
                                {
                                    sb.Append("/>");
                                }
                                else
                                {
                                    sb.Append(">");
                                }
                                break;
                            // A link without href is copied as it is. Any link with href is
                            // dropped from the output; it is inlined only when type is empty or
                            // text/css and rel is empty or stylesheet, and a successful inline is
                            // recorded on the chapter during its first parse.
                            case "link":
                                string styleName = chunk.GetParamValue("href");
                                if (string.IsNullOrEmpty(styleName))
                                {
                                    break;
                                }

                                appendContent = false;
                                string rel = chunk.GetParamValue("rel");
                                string type = chunk.GetParamValue("type");

                                bool isCss = (string.IsNullOrEmpty(type) || type.Equals("text/css", StringComparison.InvariantCultureIgnoreCase)) &&
                                    (string.IsNullOrEmpty(rel) || rel.Equals("stylesheet", StringComparison.InvariantCultureIgnoreCase));
                                if (!isCss)
                                {
                                    break;
                                }
                                styleName = RemoveQuery(styleName);
                                if (InlineCss(c, styleName, sb, result) && !c.HeadIsParsed)
                                {
                                    c.css.Add(epub.GetItemByRelativePath(c, styleName));
                                }

                                break;
                            // The body tag needs the head to have closed already, otherwise
                            // InvalidEpubException is thrown. The tag is not written; its class
                            // and style are kept on the chapter, and the style always ends with
                            // zero margin and padding, e.g. "color:red" becomes
                            // "color:red;margin:0px !important; padding:0px !important;".
                            case "body":
                                if (string.IsNullOrEmpty(result.InlinedHeadContent))
                                {
                                    throw new InvalidEpubException("no head tag in " + result.OriginalChapter.ZipPath, null);
                                }
                                bodyFound = true;
                                appendContent = false;
                                if (!this.IgnoreBodyStyle)
                                {
                                    c.BodyClass = chunk.GetParamValue("class");
                                }
                                if (c.BodyClass == null)
                                {
                                    c.BodyClass = string.Empty;
                                }
                                if (!this.IgnoreBodyStyle)
                                {
                                    c.BodyStyle = chunk.GetParamValue("style");
                                }
                                if (c.BodyStyle == null)
                                {
                                    c.BodyStyle = string.Empty;
                                }
                                else if (c.BodyStyle != string.Empty && !c.BodyStyle.EndsWith(";"))
                                {
                                    c.BodyStyle += ";";
                                }
                                c.BodyStyle += "margin:0px !important; padding:0px !important;";
                                break;
                            // Everything before the head (doctype, html tag) becomes
                            // ChapterHtmlStart, and the builder is emptied so it collects the head
                            // alone.
                            case "head":
                                result.ChapterHtmlStart = sb.ToString();
                                sb.Remove(0, sb.Length);
                                appendContent = false;
                                break;
                            // Inlining is decided by position: only images before the
                            // MaxInlinedImages-th are embedded. A successfully written image
                            // counts as one word and adds its height, and inlinedImagesLen grows
                            // by the characters its markup added.
                            case "img":
                            case "image":
                                int len = sb.Length;
                                bool inlineImage = imageCount < MaxInlinedImages;
                                if (InlineImage(chunk, sb, config, c, inlineImage))
                                {
                                    inlineContentHeight += lastImageHeight;
                                    wordCnt += 1;
                                    wordCntSinceLastChunk += 1;
                                }
                                inlinedImagesLen += sb.Length - len;
                                imageCount++;
                                appendContent = false;
                                break;
                            case "table":
                                {
                                    if (chunk.IsInstantCloseTag())
                                        break;

                                    // A chapter with any table is flagged, and the table is
                                    // counted toward the current chunk's TableCount.
                                    result.OriginalChapter.HasTables = true;
                                    totalTableCount++;
                                    //remove old width
                                    chunk.RemoveParam("width");

                                    //make sure that table style will be OK
                                    string tableStyle = chunk.GetParamValue("style");
                                    // The original style, or "empty" when there is none, is kept
                                    // in table-style-old before the width rule is forced into
                                    // style.
                                    chunk.AddParam("table-style-old", !string.IsNullOrEmpty(tableStyle) ? tableStyle : "empty");

                                    string tmp = string.Format("width:100% !important; table-layout:fixed !important", this.GetEffectiveWidth(config));
                                    if (string.IsNullOrEmpty(tableStyle))
                                    {
                                        chunk.AddParam("style", tmp);
                                    }
                                    else
                                    {
                                        if (!tableStyle.EndsWith(";"))
                                        {
                                            tableStyle += ";";
                                        }
                                        chunk.SetParamValue("style", tableStyle + tmp, 34);
                                    }
                                    chunk.GenerateHTML(sb);
                                    appendContent = false;
                                }
                                break;
                            case "tr":
                                {
                                    if (chunk.IsInstantCloseTag())
                                        break;

                                    // Each row counts as one word and carries its source offset in
                                    // fp; rows also get word-wrap, so long words can break inside
                                    // fixed-layout cells.
                                    wordCntSinceLastChunk += 1;
                                    wordCnt += 1;

                                    //dot add extra span  here 
                                    chunk.AddParam("fp", chunk.iChunkOffset.ToString());
                                    string trStyle = chunk.GetParamValue("style");

                                    if (string.IsNullOrEmpty(trStyle))
                                    {
                                        chunk.AddParam("style", "word-wrap: break-word !important;");
                                    }
                                    else
                                    {
                                        if (!trStyle.EndsWith(";"))
                                        {
                                            trStyle += ";";
                                        }
                                        chunk.SetParamValue("style", trStyle + "word-wrap: break-word !important;", 34);
                                    }
                                    chunk.GenerateHTML(sb);
                                    appendContent = false;
                                }
                                break;

                            case "div":
                                {
                                    // The div's tag is copied by the default rule; divStartPos
                                    // records where it begins so the closing div can remove it
                                    // again if the div stays empty.
                                    unmatchedContentLen = 0;
                                    lastDivPos = chunk.iChunkOffset;
                                    divContent = chunk.oHTML;
                                    divStartPos = sb.Length;
                                    divCount++;
                                    string style = chunk.GetParamValue("style");
                                    // A display none style hides the div and everything nested in
                                    // it, e.g. style="display: none".
                                    if (!string.IsNullOrEmpty(style) && Regex.IsMatch(style, "display[^:]*:[^:]*none", RegexOptions.IgnoreCase))
                                    {
                                        isDivHidden = true;
                                        divNestLevelForHidden = divCount;
                                        appendContent = false;
                                    }
                                    break;
                                }
                        }

                        // A link tag in the body has no closing tag, so one that was dropped is
                        // popped from the stack again right away.
                        if (!parseOnly && !appendContent && tagIsNotEmpty && chunk.sTag.Equals("link"))
                        {
                            CloseLastTag(openedTags, openedTagNames);
                        }
                        break;

                    case HTMLchunkType.CLOSETAG:
                        if (fixSvg)
                        {
                            appendContent = false;
                            break;
                        }
                        switch (chunk.sTag)
                        {
                            case "title":
                                if (chunk.IsInstantCloseTag())
                                {
                                    // A self-closing <title/> is expanded into an empty pair.
                                    sb.AppendFormat("<{0}></{0}>", "title");
                                    appendContent = false;
                                }
                                break;
                            case "svg":
                                appendContent = false;
                                break;
                            // For a self-closing <head/> the builder holds the prefix, which
                            // becomes ChapterHtmlStart, and the tag itself is the head content;
                            // otherwise the builder's text is the head content. The class name
                            // made unique here is checked against every class collected from
                            // stylesheets inlined earlier in the head, and from now on word
                            // wrappers use it.
                            case "head":
                                appendContent = false;
                                if (chunk.IsInstantCloseTag())
                                {
                                    result.ChapterHtmlStart = sb.ToString();
                                    result.InlinedHeadContent = chunk.oHTML;
                                }
                                else
                                {
                                    result.InlinedHeadContent = sb.ToString();
                                }
                                sb.Remove(0, sb.Length);

                                if (stopAfterHead)
                                {
                                    cont = false;
                                }

                                //generate unique CSS class name
                                result.EnsureCssClassNameUniqueness();
                                // Substring(1) drops the leading dot of the unique selector to
                                // leave a bare class name.
                                fp_start = "<" + (this.OptimizeMemory ? "w" : "span") + " class='" + result.UniqueCssClassName.Substring(1) + "' fp='";
                                break;
                            case "body":
                                // A body without any counted word still gets one wrapped no-break
                                // space at the closing body tag's offset, so the chapter has at
                                // least one position.
                                if (wordCnt == 0)
                                {
                                    string tag = this.OptimizeMemory ? "w" : "span";
                                    sb.AppendFormat("<p><{1} fp='{0}'>&nbsp;</{1}><p>", chunk.iChunkOffset, tag);
                                    wordCnt++;
                                    wordCntSinceLastChunk++;
                                }

                                // The final chunk is added only if it holds at least one word
                                // since the last split.
                                if (wordCntSinceLastChunk > 0)
                                {
                                    // Pixel height becomes pages, e.g. images of 300 and 500 px on
                                    // an 800 px page give 1.0.
                                    inlineContentHeight /= config.PageHeight;
                                    string newContent = sb.ToString();
                                    ProcessedChapterChunk prevChunk = new ProcessedChapterChunk(newContent, unmatchedContentLenSinceChunkStart, inlinedImagesLen, inlineContentHeight, wordCntSinceLastChunk);
                                    prevChunk.WordCountOffset = wordCnt - wordCntSinceLastChunk;
                                    prevChunk.TableCount = totalTableCount;
                                    result.AddChunk(prevChunk);
                                }
                                appendContent = false;
                                bodyFound = false;
                                break;
                            case "div":
                                // A div with no text and no child elements is cut back to its
                                // start and judged against bodyLen: if nothing new was written it
                                // counts as empty, more than 10 characters count as non-empty, and
                                // otherwise it is empty only if the new text is all whitespace.
                                if (!isDivHidden)
                                {
                                    if (unmatchedContentLen == 0 && divContent != null)
                                    {
                                        sb.Remove(divStartPos, sb.Length - divStartPos);
                                        bool isDivProbablyEmpty;
                                        if (sb.Length == bodyLen)
                                        {
                                            isDivProbablyEmpty = true;
                                        }
                                        else if (sb.Length - bodyLen > 10)
                                        {
                                            isDivProbablyEmpty = false;
                                        }
                                        else
                                        {
                                            isDivProbablyEmpty = true;
                                            for (int divPosInChapter = bodyLen; divPosInChapter < sb.Length; divPosInChapter++)
                                            {
                                                if (!char.IsWhiteSpace(sb[divPosInChapter]))
                                                {
                                                    isDivProbablyEmpty = false;
                                                    break;
                                                }
                                            }
                                        }

                                        // The empty div is written again with an fp attribute and
                                        // counted as a word unless all of these hold: the builder
                                        // is not empty, the div is judged empty, CompressEmptyDivs
                                        // is set, and its tag text equals the last empty div
                                        // written. So three identical spacer divs separated by
                                        // whitespace keep only the first, e.g. "<div class='sp'>"
                                        // at offset 5000 becomes "<div class='sp' fp='5000'>".
                                        if (sb.Length == 0 || (!(isDivProbablyEmpty && CompressEmptyDivs)) || lastNonEmptyDiv != divContent)
                                        {
                                            wordCnt++;
                                            wordCntSinceLastChunk++;
                                            lastNonEmptyDiv = divContent;
                                            divContent = divContent.Replace(">", string.Format(" {0}='{1}'>", "fp", lastDivPos));
                                            sb.Append(divContent);
                                            bodyLen = sb.Length + chunk.oHTML.Length;
                                        }
                                        else
                                        {
                                            // The compressed div's closing tag is dropped along
                                            // with its opening tag.
                                            appendContent = false;
                                        }
                                    }
                                    else
                                    {
                                        // A div that had content gets the soft hyphens of its last
                                        // tracked word removed.
                                        FixLastShyWord(sb);
                                    }
                                }
                                lastDivPos = divStartPos = 0;
                                divContent = null;
                                // Example: a hidden div opened at depth 2 has a child div at depth
                                // 3; closing the child keeps the flag (3 > 2), and closing the
                                // hidden div clears it (2 > 2 is false).
                                isDivHidden = isDivHidden && divCount > divNestLevelForHidden;
                                divCount--;
                                break;
                            case "p":
                                // The same soft-hyphen cleanup runs at the end of each paragraph.
                                FixLastShyWord(sb);
                                break;
                            default:
                                break;
                        }

                        if (bodyFound)
                        {
                            // Split rule: more than 32 KiB of raw body since the last split and a
                            // closing p or div, or more than 1 MiB in the builder and any closing
                            // tag.
                            if (totalContentLength > maxHtmlSizeInSingleChunk && (chunk.sTag == "p" || chunk.sTag == "div") || sb.Length > maxTotalChunkLen)
                            {
                                // Every still-open tag is closed, innermost first, so the chunk is
                                // well-formed on its own.
                                for (int j = openedTagNames.Count - 1; j >= 0; j--)
                                {
                                    sb.AppendFormat("</{0}>", openedTagNames[j]);
                                }

                                inlineContentHeight /= config.PageHeight;
                                string newContent2 = sb.ToString();
                                ProcessedChapterChunk prevChunk2 = new ProcessedChapterChunk(newContent2, unmatchedContentLenSinceChunkStart, inlinedImagesLen, inlineContentHeight, wordCntSinceLastChunk);
                                prevChunk2.WordCountOffset = wordCnt - wordCntSinceLastChunk;
                                prevChunk2.TableCount = totalTableCount;

                                result.AddChunk(prevChunk2);
                                appendContent = false;
                                // Per-chunk counters restart. wordCnt keeps running, so the next
                                // chunk's WordCountOffset continues from here, and TableCount is
                                // counted per chunk.
                                wordCntSinceLastChunk = totalTableCount = 0;
                                inlineContentHeight = 0;
                                inlinedImagesLen = totalContentLength = 0;
                                sb.Remove(0, sb.Length);
                                fixSvg = true;
                            }
                            // Pops the top of the stack for each closing tag other than svg,
                            // whatever its name, so the stack follows nesting depth rather than
                            // matching names; it also runs right after a split, removing the tag
                            // whose closing triggered it.
                            if (chunk.sTag != "svg")
                            {
                                if (!chunk.IsInstantCloseTag())
                                {
                                    CloseLastTag(openedTags, openedTagNames);
                                }
                            }
                        }
                        break;

                    case HTMLchunkType.TEXT:
                        textStopWatch.Start();
                        try
                        {
                            // Text is ignored outside the body, inside hidden divs, and when it is
                            // empty or whitespace only.
                            if (!bodyFound)
                            {
                                break;
                            }

                            if (isDivHidden)
                            {
                                break;
                            }

                            if (string.IsNullOrEmpty(chunk.oHTML))
                            {
                                break;
                            }

                            if (chunk.oHTML.Trim().Length == 0)
                            {
                                break;
                            }

                            // Any text makes the enclosing div non-empty.
                            unmatchedContentLen += chunk.oHTML.Length;

                            // SplitText writes the wrapped words and returns how many it wrapped.
                            int wordsInChunk =
                                SplitText(sb, chunk, p.oEnc, result, fp_start, fp_end);
                            wordCnt += wordsInChunk;
                            wordCntSinceLastChunk += wordsInChunk;
                            appendContent = false;
                        }
                        finally
                        {
                            textStopWatch.Stop();
                        }
                        break;

                    default:
                        break;
                }
                //chunks that does not fall in none of the processing blocks should be appended as they are
                if (appendContent)
                {
                    // Raw copy for every chunk that no case claimed, e.g. closing p or span tags.
                    sb.Append(chunk.oHTML);
                }

                if (bodyFound)
                {
                    // Counts raw chunk length, not output length, so inlined images and
                    // stylesheets do not move the soft limit.
                    totalContentLength += chunk.oHTML.Length;
                }
            }

            // Head information is complete after either mode; content and anchor children are
            // marked parsed only after a full pass.
            c.HeadIsParsed = true;
            if (!stopAfterHead)
            {
                c.ContentIsParsed = true;
                c.CopyParseInfoToAnchorChildren();
            }
            p.CleanUp();

            stopwatch.Stop();

            // Reached when no chunk was produced, e.g. there is no closing body tag or this was a
            // head-only pass. A chapter without words gets the provider's no-content text as
            // wrapped words at offset 0, and whatever the builder holds becomes the single chunk.
            if (result.ChunkCount == 0)
            {
                if (wordCnt == 0)
                {
                    sb.Append("<p style='margin: 0; padding: 0; text-align: center;'>");
                    HTMLchunk noContentDiv = new HTMLchunk(false)
                    {
                        iChunkOffset = 0,
                        oHTML = resProvider.GetNoChapterContentText()
                    };
                    int wordsInChunk = SplitText(sb, noContentDiv, p.oEnc, result, fp_start, fp_end);
                    wordCnt += wordsInChunk;
                    wordCntSinceLastChunk += wordsInChunk;
                    sb.Append("</p>");
                }

                string processedContent = sb.ToString();
                ProcessedChapterChunk prevChunk = new ProcessedChapterChunk(processedContent, unmatchedContentLenSinceChunkStart, inlinedImagesLen, inlineContentHeight, wordCntSinceLastChunk);
                prevChunk.WordCountOffset = wordCnt - wordCntSinceLastChunk;
                result.AddChunk(prevChunk);
            }
            // WordCount totals every wrapped unit, including list items, rows, images, re-emitted
            // empty divs and placeholders.
            result.WordCount = wordCnt;
            return result;
        }

        /// <summary>
        /// Pops one entry from both stacks without comparing the closing tag's name.
        /// </summary>
        private void CloseLastTag(List<string> openedTags, List<string> openedTagNames)
        {
            if (openedTagNames.Count > 0 && openedTags.Count > 0)
            {
                openedTags.RemoveAt(openedTags.Count - 1);
                openedTagNames.RemoveAt(openedTagNames.Count - 1);
            }
            else if (!IgnoredInvalidTagClosures)
            {
                throw new InvalidEpubException("invalid html markup - missing tag closure", new ArgumentOutOfRangeException());
            }
        }

        /// <summary>
        /// Replaces the recorded word in place with its soft hyphens removed, at the index
        /// SplitText saved.
        /// </summary>
        private void FixLastShyWord(StringBuilder sb)
        {
            if (string.IsNullOrEmpty(lastShyWord))
            {
                return;
            }
            sb.Remove(lastShyWordIndex, lastShyWord.Length);
            string fixed1 = StringUtils.RemoveShy(lastShyWord);
            sb.Insert(lastShyWordIndex, fixed1);
            lastShyWord = null;
        }

        /// <summary>
        /// Wraps each word of a text chunk in wrapperBegin, its offset, "'&gt;", the word and
        /// wrapperEnd, and returns the number of words. The offset is the word's byte position in
        /// the source under enc, counted from the chunk's offset. Trace " Hi there" at offset 100
        /// in UTF-8: the leading space moves the position to 101, "Hi" gets fp 101 and "there" gets
        /// fp 104, and the separator stays inside the first wrapper, giving "...fp='101'&gt;Hi
        /// &lt;/w&gt;" then "...fp='104'&gt;there&lt;/w&gt;".
        /// </summary>
        private int SplitText(StringBuilder sb, HTMLchunk chunk, Encoding enc, ProcessedChapter chapter, string wrapperBegin, string wrapperEnd)
        {
            string parsedData = chunk.oHTML;
            int pos = chunk.iChunkOffset;

            int wordsInChunk = 0;

            // Leading and trailing whitespace is checked before trimming and written as one plain
            // space outside the wrappers.
            bool appendSpaceAtEnd = parsedData.Length > 0 && char.IsWhiteSpace(parsedData[parsedData.Length - 1]);
            bool appendSpaceAtBeg = parsedData.Length > 0 && char.IsWhiteSpace(parsedData[0]);
            if (appendSpaceAtBeg)
            {
                sb.Append(' ');
            }
            int wordPos = pos + (appendSpaceAtBeg ? 1 : 0);

            parsedData = parsedData.Trim(TrimChars);
            // After trimming, text that held only whitespace returns 0, having written at most one
            // space.
            if (parsedData.Length == 0)
            {
                return 0;
            }
            // Once any text in the chapter contains a soft hyphen, every later call tracks the
            // last word of its chunk.
            chapter.UsesSoftHyphenation = chapter.UsesSoftHyphenation || StringUtils.ContainsShy(parsedData);

            int wordStartPosInChapter = wordPos;

            shyWordBuilder.Remove(0, shyWordBuilder.Length);
            lastWordBuilder.Remove(0, lastWordBuilder.Length);
            for (int i = 0; i < parsedData.Length; i++)
            {
                char c = parsedData[i];
                WordPosBuffer[0] = c;
                // The position advances before the character is classified, so at a separator
                // wordPos already points past it, at the next word's first byte.
                wordPos += enc.GetByteCount(WordPosBuffer);

                // Non-separators before the last character build up the word; a separator with no
                // word pending, e.g. a second space, is written bare between wrappers.
                if (Array.IndexOf(WhiteSpaceChars, c) == -1 && parsedData.Length - 1 > i)
                {
                    lastWordBuilder.Append(c);
                    continue;
                }
                else if (lastWordBuilder.Length == 0 && parsedData.Length - 1 != i)
                {
                    sb.Append(c);
                    continue;
                }

                // The final character is always part of the last word, which is closed here.
                if (i == parsedData.Length - 1)
                {
                    lastWordBuilder.Append(c);
                }

                // word border
                sb.Append(wrapperBegin);
                // Word border: the wrapper opens with the word's start offset.
                sb.Append(wordStartPosInChapter);
                sb.Append('\'');
                sb.Append('>');

                bool lastChar = i == parsedData.Length - 1;
                // Only a chunk's last word is mirrored into shyWordBuilder, in exactly the encoded
                // form written to the builder, so its length matches what FixLastShyWord later
                // removes.
                bool shouldAppendInShyBulder = lastChar && chapter.UsesSoftHyphenation && !OmitShyEntities;
                if (EncodeNonAscii)
                {
                    for (int j = 0; j < lastWordBuilder.Length; j++)
                    {
                        char ch = lastWordBuilder[j];
                        // The parser decodes entities, so angle brackets are escaped again here.
                        if (ch == '<')
                        {
                            AppendSpecialEntity(sb, shyWordBuilder, "&lt;", shouldAppendInShyBulder);
                            continue;
                        }
                        if (ch == '>')
                        {
                            AppendSpecialEntity(sb, shyWordBuilder, "&gt;", shouldAppendInShyBulder);
                            continue;
                        }
                        if (System.Convert.ToInt32(ch) > 127)
                        {

                            // With OmitShyEntities, soft hyphens are dropped instead of being
                            // written as entities.
                            if (ch == '\u00AD' && OmitShyEntities)
                            {
                                continue;
                            }

                            // Example: 'é' is written as "&#233;".
                            AppendCharEncoded(sb, ch);

                            if (shouldAppendInShyBulder)
                            {
                                AppendCharEncoded(shyWordBuilder, ch);
                            }
                        }
                        else
                        {
                            sb.Append(ch);
                            if (shouldAppendInShyBulder)
                            {
                                shyWordBuilder.Append(ch);
                            }
                        }
                    }
                }
                else
                {
                    sb.Append(lastWordBuilder);

                    if (shouldAppendInShyBulder)
                    {
                        shyWordBuilder.Append(lastWordBuilder);
                    }
                }

                // The separator is written inside the wrapper, right after the word.
                if (!lastChar)
                {
                    // A non-ASCII separator (only U+00A0 is listed) becomes &nbsp; when encoding
                    // so the output stays ASCII.
                    if (!EncodeNonAscii || c <= 127)
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        sb.Append("&nbsp;");
                    }
                }

                wordsInChunk++;
                // The next word starts at the byte after this separator.
                wordStartPosInChapter = wordPos;
                if (lastChar && chapter.UsesSoftHyphenation)
                {
                    string word = shyWordBuilder.ToString();
                    if (StringUtils.ContainsShy(word))
                    {
                        lastShyWord = word;
                        // The word is the last thing written, so its start is the builder length
                        // minus its length; wrapperEnd follows it.
                        lastShyWordIndex = sb.Length - word.Length;
                    }
                }
                sb.Append(wrapperEnd);

                lastWordBuilder.Remove(0, lastWordBuilder.Length);
                shyWordBuilder.Remove(0, shyWordBuilder.Length);
            }

            if (appendSpaceAtEnd)
            {
                sb.Append(' ');
            }

            return wordsInChunk;
        }

        private void AppendSpecialEntity(StringBuilder sb, StringBuilder shyBuilder, string entity, bool appendInShyBuilder)
        {
            sb.Append(entity);
            if (appendInShyBuilder)
            {
                shyBuilder.Append(entity);
            }
        }

        /// <summary>
        /// &amp; is replaced first so the entities added after it are not escaped again;
        /// apostrophes are escaped because attributes are written in single quotes, e.g. a'b&amp;c
        /// becomes a&amp;#39;b&amp;amp;c. Null or empty input is returned unchanged.
        /// </summary>
        private static string EncodeAttributeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("&", "&amp;").Replace("'", "&#39;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private void AppendCharEncoded(StringBuilder sb, char ch)
        {
            sb.Append("&#");
            sb.Append(System.Convert.ToInt32(ch));
            sb.Append(';');
        }

        /// <summary>
        /// Writes a replacement img tag and returns true, or returns false if any step throws. The
        /// source comes from src on img tags, or from href and then xlink:href on svg image
        /// elements, with query and fragment removed.
        /// </summary>
        private bool InlineImage(HTMLchunk chunk, StringBuilder sb, HtmlWrapperConfig config, Chapter c, bool canInline)
        {
            bool ret = false;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            string src = null;
            if (chunk.sTag == "img")
            {
                src = chunk.GetParamValue("src");
            }
            else
            {
                src = chunk.GetParamValue("href");
                if (string.IsNullOrEmpty(src))
                {
                    src = chunk.GetParamValue("xlink:href");
                }
            }
            if (src != null)
            {
                src = RemoveQuery(src);
            }
            int pos = chunk.iChunkOffset;
            try
            {
                if (string.IsNullOrEmpty(src))
                {
                    throw new ArgumentException("image at position " + pos + " has no source: " + chunk.oHTML);
                }

                byte[] inlinedData = null;
                bool isInlined = false;
                string dataQualifier = null;

                // Data URIs are split at the first comma: "data:image/png;base64,AAAA" keeps
                // "data:image/png;base64," as the qualifier and decodes the rest. Without a comma
                // the whole URI is decoded, which throws, so the method returns false.
                if (src.StartsWith("data:"))
                {
                    int semicolIndex = src.IndexOf(',');
                    dataQualifier = src.Substring(0, semicolIndex + 1);
                    inlinedData = System.Convert.FromBase64String(src.Substring(semicolIndex + 1));
                    isInlined = true;
                }

                ContentItem conItem = isInlined ? null : epub.GetItemByRelativePath(c, src);
                if (conItem == null && !isInlined)
                {
                    throw new EntryNotFoundException(src);
                }

                T decoded = default(T);
                ImageSize decodedImage = null;
                if (!isInlined)
                {
                    decodedImage = DecodeImageBounds(c, conItem, chunk.iChunkOffset, config, out decoded);
                }
                else
                {
                    decodedImage = DecodeInlinedImageBounds(config, inlinedData, out decoded);
                }

                // Only package images within the inline budget go through OptimizeImage; data URIs
                // keep their already decoded bytes.
                if (canInline && !isInlined)
                {
                    inlinedData = OptimizeImage(conItem, decodedImage, decoded);
                }

                bool dimsFixed = false;
                sb.Append("<img ");
                if (!isInlined)
                {
                    // epub-src records the image's package path, and lazy-image marks one that is
                    // left as a placeholder.
                    chunk.AddParam("epub-src", conItem.ZipPath);
                }

                if (!canInline && !isInlined)
                {
                    chunk.AddParam("lazy-image", "true");
                }

                // Copies the remaining attributes in single quotes; src, xlink:href, width, height
                // and style are replaced by the values written below, and commas in alt become
                // spaces.
                for (int i = 0; i < chunk.iParams; i++)
                {
                    if (chunk.sParams[i] == "src" ||
                        chunk.sParams[i] == "xlink:href" ||
                        chunk.sParams[i] == "width" ||
                        chunk.sParams[i] == "height")
                    {
                        continue;
                    }

                    if (chunk.sParams[i] == "alt")
                    {
                        sb.AppendFormat("{0}='{1}' ", chunk.sParams[i], EncodeAttributeValue(chunk.sValues[i].Replace(',', ' ')));
                        continue;
                    }

                    if (chunk.sParams[i] == "style")
                    {
                        continue;
                    }
                    sb.AppendFormat("{0}='{1}' ", chunk.sParams[i], EncodeAttributeValue(chunk.sValues[i]));
                }

                if (!dimsFixed)
                {
                    // The fitted size is written as inline style, e.g. 560 by 420 gives
                    // style='width:560px; height:420px'.
                    sb.AppendFormat("{2}='width:{0}px; height:{1}px' ", decodedImage.Width, decodedImage.Height, "style");
                }
                sb.AppendFormat("{1}='{0}' ", pos, "fp");

                // Embedded images get a data URI, using the item's media type for package files
                // and the original qualifier for data URIs; all others get the provider's default
                // image.
                if (canInline || isInlined)
                {
                    if (!isInlined)
                    {
                        sb.AppendFormat("src='data:{0};base64,", conItem.MediaType);
                    }
                    else
                    {
                        sb.AppendFormat("src='{0}", EncodeAttributeValue(dataQualifier));
                    }

                    // Falls back to the raw package bytes when OptimizeImage returned null.
                    if (inlinedData == null)
                    {
                        inlinedData = epub.GetContent(conItem.ZipPath);
                    }
                    sb.Append(System.Convert.ToBase64String(inlinedData));
                }
                else
                {
                    sb.AppendFormat("src='{0}'", resProvider.GetDefaultImageBase64());
                }
                sb.Append("' />");
                lastImageHeight = decodedImage.Height;
                ret = true;
            }
            catch (EntryNotFoundException)
            {
            }
            catch (Exception)
            {
            }
            stopwatch.Stop();

            return ret;
        }

        /// <summary>
        /// Finds the size in the cheapest way available: for a chapter already fully parsed, the
        /// ImageData recorded for the same package path; else the header bytes only; else a full
        /// decode through Decoder, which also yields the decoded value. The last two record new
        /// ImageData on the chapter. Every result is fitted to the content width and the page
        /// height minus twice the top/bottom margin, e.g. 800 − 2 × 30 = 740.
        /// </summary>
        private ImageSize DecodeImageBounds(Chapter c, ContentItem imageItem, int inPos, HtmlWrapperConfig cfg, out T decoded)
        {
            ImageSize decodedImgSize = null;
            decoded = default(T);
            byte[] inlinedData;
            if (c.ContentIsParsed)
            {
                foreach (ImageData imageData in c.images)
                {
                    if (imageData.Image.ZipPath == imageItem.ZipPath)
                    {
                        decodedImgSize = imageData.FitToScreen(GetEffectiveWidth(cfg), GetEffectiveHeight(cfg) - 2 * cfg.TopBottomMargin);
                        break;
                    }
                }
            }

            if (decodedImgSize != null)
            {
                return decodedImgSize;
            }

            using (Stream input = epub.GetContentStream(imageItem.ZipPath))
            {
                decodedImgSize = DecodeOnlySize(input);
                if (decodedImgSize != null)
                {
                    return ResizeToScreen(cfg, decodedImgSize, c, imageItem, inPos);
                }
            }

            decodedImgSize = new ImageSize();
            inlinedData = GetContent(imageItem.ZipPath);
            decoded = this.Decoder.DecodeImageAndBound(decodedImgSize, inlinedData);
            return ResizeToScreen(cfg, decodedImgSize, c, imageItem, inPos);
        }

        /// <summary>
        /// Same header-then-full-decode order for data URI bytes, but the result is not recorded on
        /// the chapter.
        /// </summary>
        private ImageSize DecodeInlinedImageBounds(HtmlWrapperConfig cfg, byte[] data, out T decoded)
        {
            decoded = default(T);
            ImageSize imgSize = null;

            try
            {
                int width, height;
                ImageHeader.GetDimensions(data, out width, out height);
                imgSize = new ImageSize();
                imgSize.Height = height;
                imgSize.Width = width;
            }
            catch
            {
            }

            if (imgSize == null)
            {
                imgSize = new ImageSize();
                decoded = this.Decoder.DecodeImageAndBound(imgSize, data);
            }

            return new ImageData
            {
                OriginalWidth = imgSize.Width,
                OriginalHeight = imgSize.Height
            }.FitToScreen(this.GetEffectiveWidth(cfg), this.GetEffectiveHeight(cfg) - 2 * cfg.TopBottomMargin);
        }

        /// <summary>
        /// Records the image's original size, package item and source offset on the chapter, then
        /// fits it to the screen.
        /// </summary>
        private ImageSize ResizeToScreen(HtmlWrapperConfig cfg, ImageSize imgSize, Chapter c,
            ContentItem imageItem, int inputPos)
        {
            ImageData chImage = new ImageData()
            {
                OriginalWidth = imgSize.Width,
                OriginalHeight = imgSize.Height,
                Image = imageItem,
                InputPosition = inputPos
            };
            c.images.Add(chImage);
            return chImage.FitToScreen(GetEffectiveWidth(cfg), GetEffectiveHeight(cfg) - 2 * cfg.TopBottomMargin);
        }

        /// <summary>
        /// Returns null when the header cannot be read, which sends the caller to a full decode;
        /// disposing the reader also closes the stream.
        /// </summary>
        private ImageSize DecodeOnlySize(Stream imageStream)
        {
            try
            {
                int w, h;
                using (BinaryReader reader = new BinaryReader(imageStream))
                {
                    ImageHeader.GetDimensions(reader, out w, out h);
                }
                return new ImageSize()
                {
                    Width = w,
                    Height = h
                };

            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Default returns the stored bytes unchanged; overrides may re-encode them using size and
        /// decoded, which is default(T) unless a full decode happened.
        /// </summary>
        public virtual byte[] OptimizeImage(ContentItem image, ImageSize size, T decoded)
        {
            return epub.GetContent(image.ZipPath);
        }

        /// <summary>
        /// Reads the script as UTF-8 text; a missing or unreadable file throws before anything is
        /// written, and the result is false.
        /// </summary>
        private bool InlineJavascript(Chapter c, string src, StringBuilder sb)
        {
            try
            {
                string jscontent = GetEpubTextResource(c, src);
                sb.Append("<script type='text/javascript'>");
                sb.Append(jscontent);
                sb.Append("</script>");
                return true;
            }
            catch (EntryNotFoundException)
            {
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Class names are collected from the stylesheet before any filtering, and background rules
        /// are removed only when CssOptions asks for it.
        /// </summary>
        private bool InlineCss(Chapter c, string src, StringBuilder sb, ProcessedChapter result)
        {
            try
            {
                string csscontent = GetEpubTextResource(c, src);
                GetAllCssClassNames(csscontent, result);
                sb.Append("<style type='text/css'>");
                if (CssOptions.ShouldParseCss())
                {
                    csscontent = ParseCss(src, csscontent);
                }
                sb.Append(csscontent);
                sb.Append("</style>");
                return true;
            }
            catch (EntryNotFoundException)
            {
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds each matched class name, without its dot, to the chapter's set that
        /// EnsureCssClassNameUniqueness checks against.
        /// </summary>
        private void GetAllCssClassNames(string css, ProcessedChapter result)
        {
            MatchCollection matches = CssClassRegex.Matches(css);
            for (int i = 0; i < matches.Count; i++)
            {
                result.AddCssClassName(matches[i].Value.Substring(1));
            }
        }

        /// <summary>
        /// Virtual so subclasses can rewrite stylesheets; the default only strips background
        /// declarations.
        /// </summary>
        protected virtual string ParseCss(string src, string original)
        {
            if (this.CssOptions.ShouldRemoveBackgroundRules())
            {
                return backgroundRegex.Replace(original, string.Empty);
            }
            return original;
        }

        /// <summary>
        /// Drops every event subscriber and disposes the background chunk loader.
        /// </summary>
        public virtual void Dispose()
        {
            this.OnConfigurationChanged = null;
            if (this.cacheLoadQueue != null)
            {
                this.cacheLoadQueue.Dispose();
            }
            this.cacheLoadQueue = null;
        }

        /// <summary>
        /// Writes a chapter's head content for display: side margins in its body rule are forced to
        /// zero, and background declarations are removed when CssOptions asks for it.
        /// </summary>
        public void InlineHead(StringBuilder sb, string headContent)
        {
            headContent = this.ClearSideMargins(headContent);
            if (this.CssOptions.ShouldRemoveBackgroundRules())
            {
                headContent = ChapterProcessor<T>.backgroundRegex.Replace(headContent, string.Empty);
            }
            sb.Append(headContent);
        }

        /// <summary>
        /// Applies only when the head text contains a style element and a body rule; e.g. "body {
        /// margin-left: 2em; color: red }" becomes "body { margin-left : 0 !important; color: red
        /// }". The rewritten rule text replaces every occurrence of the original text in the head.
        /// </summary>
        private string ClearSideMargins(string original)
        {
            if (ChapterProcessor<T>._headStyleRegEx.IsMatch(original))
            {
                Match match = ChapterProcessor<T>._bodyStyleRegex.Match(original);
                if (@match.Success)
                {
                    string few = match.Groups["body_content"].Value;
                    string full = ChapterProcessor<T>._bodyStyleSideMarginRegex.Replace(few, @"margin-${side} : 0 !important");
                    return original.Replace(few, full);
                }
            }
            return original;
        }

        /// <summary>
        /// Decodes as UTF-8 regardless of any charset the resource declares.
        /// </summary>
        private string GetEpubTextResource(Chapter c, string src)
        {
            byte[] pageBytes = GetEpubData(c, src);
            return System.Text.Encoding.UTF8.GetString(pageBytes, 0, pageBytes.Length);
        }

        /// <summary>
        /// Resolves src relative to the chapter; an unknown path throws EntryNotFoundException,
        /// which the inlining methods catch.
        /// </summary>
        private byte[] GetEpubData(Chapter c, string src)
        {
            ContentItem contItem = epub.GetItemByRelativePath(c, src);
            if (contItem == null)
            {
                throw new EntryNotFoundException(src);
            }
            return GetContent(contItem.ZipPath);
        }

        protected virtual byte[] GetContent(string src)
        {
            return epub.GetContent(src);
        }

        /// <summary>
        /// Strips a query and then a fragment, e.g. "img/a.png?v=2#x" becomes "img/a.png".
        /// </summary>
        private string RemoveQuery(string src)
        {
            int ind = src.IndexOf("?");
            if (ind != -1)
            {
                src = src.Substring(0, ind);
            }
            ind = src.IndexOf("#");
            if (ind != -1)
            {
                return src.Substring(0, ind);
            }
            return src;
        }

        /// <summary>
        /// The parser keeps each chunk's raw HTML in oHTML while decoding entities in text, which
        /// is why SplitText escapes angle brackets again.
        /// </summary>
        private static HTMLparser ParserInstance
        {
            get
            {
                lock (parserLock)
                {
                    if (parserSingleton == null)
                    {
                        parserSingleton = new HTMLparser();
                        parserSingleton.bAutoExtractBetweenTagsOnly = false;
                        parserSingleton.bAutoKeepComments = false;
                        parserSingleton.bAutoKeepScripts = false;
                        parserSingleton.bCompressWhiteSpaceBeforeTag = true;
                        parserSingleton.bKeepRawHTML = true;

                        parserSingleton.bDecodeEntities = true;
                        parserSingleton.bDecodeMiniEntities = true;

                        parserSingleton.SetChunkHashMode(false);
                        parserSingleton.SetEncoding(Encoding.UTF8);
                    }
                    return parserSingleton;
                }
            }
        }

        /// <summary>
        /// Writes the viewport meta, pagination CSS and script globals for the current
        /// configuration; uniqueName is handed to the provider's paging style.
        /// </summary>
        public void InlinePaginationHeader(StringBuilder sb, string uniqueName)
        {
            InlinePaginationStuff(sb, this.CurrentConfig, uniqueName);
        }

        private void InlinePaginationStuff(StringBuilder sb, HtmlWrapperConfig config, string cssUnique)
        {
            this.AppendPaginationMeta(sb, config);
            this.AppendPaginationCss(sb, config, cssUnique);
            this.AppendPaginationScripts(sb, config);
        }

        private void AppendPaginationMeta(StringBuilder sb, HtmlWrapperConfig config)
        {
            if (!this.MatchDeviceDpi)
            {
                // The viewport is fixed to the configured page size with user scaling off;
                // MatchDeviceDpi adds device DPI and pins the scale to 1.
                sb.AppendFormat("<meta id='viewport' name='viewport' content='width={0},height={1},user-scalable=no' />\r\n", config.PageWidth, config.PageHeight);
            }
            else
            {
                sb.AppendFormat("<meta id='viewport' name='viewport' content='width={0},height={1},user-scalable=no, target-densitydpi=device-dpi, initial-scale=1, maximum-scale=1' />\r\n", config.PageWidth, config.PageHeight);
            }

            sb.AppendLine("<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />");
        }

        /// <summary>
        /// Rules are written in this order: custom font declarations, the provider's paging style,
        /// #content padding, fonts, alignment, line height and colours; of rules with equal
        /// specificity the later one wins.
        /// </summary>
        private void AppendPaginationCss(StringBuilder sb, HtmlWrapperConfig config, string uniqueClassName)
        {
            string textSelector = string.Format("body, {0}, {0} p, {0} span, {0} a, {0} div, {0} li", "#content");
            string hTextSelector = string.Format("{0}, {1} h1, {1} h2, {1} h3, {1} h4, {1} h5, {1} h6", textSelector, "#content");

            sb.AppendLine("<style type='text/css'>");

            customFonts.AddFontDeclarations(sb);
            sb.AppendLine(resProvider.GetPagingStyle(uniqueClassName));

            // Example: TopBottomMargin 30 writes "#content { padding-top: 30px; padding-bottom:
            // 30px }".
            sb.AppendFormat("{0} {1} padding-top: {2}px; padding-bottom: {2}px {3}\r\n", "#content", "{", config.TopBottomMargin, "}");
            sb.AppendFormat("{0} {1} padding-right: {2}px; padding-left: {2}px {3}\r\n", "#content", "{", config.SideMargin, "}");

            //HTML content div should not have any margins
            sb.AppendFormat("{0} {{ margin: 0 !important }}", "#content");

            // A registered custom font maps the face name to its family; an unregistered name is
            // used as the family directly.
            string fontFamily = config.FontFace;
            AbstractCustomFont font = this.customFonts.GetFontByName(fontFamily);
            if (font != null)
            {
                fontFamily = font.FontFamily;
            }
            sb.AppendFormat("{0} {3} font-size: {1}pt;{4}\r\n", textSelector, config.FontSize, fontFamily, "{", "}");
            sb.AppendFormat("{0} {3} font-family: {2} {4}\r\n", hTextSelector, config.FontFace, fontFamily, "{", "}");
            sb.AppendFormat("{0} {3} font-weight: {1} {4}\r\n", hTextSelector, config.FontBold ? "bold" : "normal", fontFamily, "{", "}");
            if (!string.IsNullOrEmpty(config.Align))
            {
                sb.AppendFormat("{0} {2} text-align: {1}; {3}\r\n", hTextSelector, config.Align, "{", "}");
            }
            // -1 means no line height is set; the invariant culture keeps the decimal point, so
            // 1.5 is never written as 1,5.
            if (config.LineSpacing != -1d)
            {
                sb.AppendFormat("{0} {2} line-height: {1}; {3}\r\n", hTextSelector, config.LineSpacing.ToString(CultureInfo.InvariantCulture), "{", "}");
            }

            // Colour rules are added in night mode or when the book uses non-default colours.
            if (config.NightMode || (this.epubColors != null && !this.epubColors.UseDefault))
            {
                AppendNightModeCss(sb, config, textSelector, hTextSelector, config.NightMode);
            }
            sb.AppendLine("</style>");
        }

        /// <summary>
        /// Text colour is NightModeForeground in night mode and NightModeBackground otherwise; the
        /// same value colours #lgm-divider and hr borders.
        /// </summary>
        private void AppendNightModeCss(StringBuilder sb, HtmlWrapperConfig config, string textSelector, string hTextSelector, bool night)
        {
            sb.AppendFormat("{0} {2} color: {1} {3}\r\n", hTextSelector, night ? config.NightModeForeground : config.NightModeBackground, "{", "}");

            sb.AppendFormat("{0} {2} color: {1} {3}\r\n", hTextSelector, night ? config.NightModeForeground : config.NightModeBackground, "{", "}");

            sb.AppendFormat("{0} {2} color: {1} {3}\r\n", "#lgm-divider", night ? config.NightModeForeground : config.NightModeBackground, "{", "}");
            sb.AppendFormat("hr {1} border-color:{0} {2}", night ? config.NightModeForeground : config.NightModeBackground, "{", "}");
        }

        private void AppendPaginationScripts(StringBuilder sb, HtmlWrapperConfig config)
        {
            sb.AppendLine("<script type='text/javascript'>");
            sb.AppendLine(resProvider.GetJQuery());
            sb.AppendLine(resProvider.GetPagingScript());
            if (UseCssFixedWorkaround)
            {
                sb.AppendLine("css_fixed_workaround=true;");
            }
            if (!config.UseDefaultColors)
            {
                // colors are reversed here intentionally
                sb.AppendLine("foreColor=\"" + config.NightModeBackground + "\";");
                sb.AppendLine("backColor=\"" + config.NightModeForeground + "\";");
                sb.AppendLine("hightlightColor=\"" + config.HighlightColor + "\";");
            }
            bool nightModeEnabled = config.NightMode || (epubColors != null && !epubColors.UseDefault);
            // bool.ToString gives "True" or "False", so it is lower-cased into a script literal.
            sb.AppendLine("startedInNightMode=" + nightModeEnabled.ToString().ToLower() + ";");

            // At least one image is always allowed to load, e.g. a setting of 0 is written as 1.
            int maxLdImg = Math.Max(1, this.MaxImagesLoadedInBrowser);
            sb.AppendLine("maxLoadedImages=" + maxLdImg + ";");
            sb.AppendLine("defaultImageSource=\"" + resProvider.GetDefaultImageBase64() + "\";");
            sb.AppendLine("loadingImageSource=\"" + resProvider.GetLoaderImageBase64() + "\";");
            sb.AppendLine("pointerStartImageSrc=\"" + resProvider.GetSelectionPointerStartBase64() + "\";");
            // When both selection pointers use the same image, the end pointer reuses the start
            // string instead of embedding the same base64 data twice.
            if (resProvider.HasSameSelectionPointers)
            {
                sb.AppendLine("pointerEndImageSrc = pointerStartImageSrc;");
            }

            else
            {
                sb.AppendLine("pointerEndImageSrc=\"" + resProvider.GetSelectionPointerEndBase64() + "\";");
            }
            sb.AppendLine("</script>");
        }

        /// <summary>
        /// ForceRemoveBackgroundRules is the public switch, while RemoveBackgroundRules is kept up
        /// to date by the processor from night mode and colours; stylesheets are rewritten only
        /// when either one is set.
        /// </summary>
        public class CssParserOptions
        {
            public bool ForceRemoveBackgroundRules { get; set; }

            internal bool RemoveBackgroundRules { get; set; }

            internal bool ShouldParseCss()
            {
                return ShouldRemoveBackgroundRules();
            }

            internal bool ShouldRemoveBackgroundRules()
            {
                return ForceRemoveBackgroundRules || RemoveBackgroundRules;
            }
        }
    }
}
