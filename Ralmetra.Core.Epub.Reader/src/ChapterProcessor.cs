/*
 * Turns one EPUB chapter's XHTML into chunked HTML for an in-app browser, and builds the head
 * block (viewport, CSS, scripts) that pages it. Process and ParseHead first look in a
 * weak-reference memory cache and then a persistent file cache. If both miss, they run WrapHtml
 * under the shared parser lock, and a full parse is then written to disk on a background task.
 * WrapHtml reads the parser's chunks in a single pass: it inlines stylesheets, scripts and images,
 * wraps words through the word-split strategy, tags elements with fp source offsets and cuts the
 * body into ProcessedChapterChunk pieces by size. The configuration object is guarded by sync, and
 * each effective change raises OnConfigurationChanged with flags for what differed, while
 * CssOptions tracks whether background rules must be stripped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Extensions;
using Ralmetra.Core.Epub.Reader.Fonts;
using Ralmetra.Core.Epub.Reader.Words;
using Ralmetra.Core.Utils;
using Majestic12;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Abstract base class for Epub chapter processing
    /// Handles basic things: including referenced content (javascript, css files, images) to the document
    /// replacing the body tag with a simple div with class .body  
    /// </summary>
    [Obsolete("Please use StandardChapterProcessor")]
    public abstract class ChapterProcessor<T> : IChapterHtmlWrapper, IDisposable
    {
        /// <summary>
        /// Potential to keep one singleton parser (thread starvation)
        /// (parser is heavy to create (parse stuff etc.)). 
        /// However it is synchronous now  (lock)
        /// </summary>
        private static HTMLparser parserSingleton;
        #region Fields
        /// <summary>
        /// Guards creation of the shared parser and every use of it. Process and ParseHead hold
        /// this lock for the whole WrapHtml call, because the single HTMLparser keeps per-document
        /// state between Init and CleanUp.
        /// </summary>
        private static readonly object parserLock = new object();
        /// <summary>
        /// Set of custom fonts (they are declared and inlined in SVG with embedded base64 encoded data)
        /// </summary>
        private readonly CustomFontRepo customFonts = new CustomFontRepo();

        /// <summary>
        /// Synchronizes access to the config
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// The epub
        /// </summary>
        protected EpubContainer epub;

        /// <summary>
        /// The soft cache of already processed chapters (using weak refs)
        /// </summary>
        private readonly Dictionary<string, WeakReference> processedCache =
            new Dictionary<string, WeakReference>();

        /// <summary>
        /// The hard cache (to persistent store)
        /// </summary>
        protected PersistentChapterCache hardCache;

        /// <summary>
        /// The raw content provider.
        /// </summary>
        protected IStaticResourcesProvider resProvider;

        /// <summary>
        /// the color config.
        /// </summary>
        protected IEpubColorConfig epubColors;

        /// <summary>
        /// The associated checksum calculator.
        /// </summary>
        protected IMD5HashCalculator hashCalc;

        /// <summary>
        /// The attachment input/output.
        /// </summary>
        private readonly ISimpleIO io;

        /// <summary>
        /// Max single chunk html content size (in bytes)
        /// </summary>
        private int maxHtmlSizeInSingleChunk = 32 * 1024;

        /// <summary>
        /// Maximum overall chunk size
        /// </summary>
        private int maxTotalChunkLen = 1024 * 1024;

        /// <summary>
        /// Find as many words wrapped in spans as possible
        /// </summary>
        private readonly IWordSplitStrategy wordSplit;

        /// <summary>
        /// <see cref="CoverHtml"/>
        /// </summary>
        private ContentItem coverHtml;

        /// <summary>
        /// <see cref="CoverImage"/>
        /// </summary>
        private ContentItem coverImage;

        /// <summary>
        /// Flag which indicates that a cover page is analyzed during this session.
        /// </summary>
        private bool coverHtmlFound;

        /// <summary>
        /// The HF config
        /// </summary>
        private HtmlWrapperConfig config;

        /// <summary>
        /// The queue holding asynchronous chunk load requests
        /// </summary>
        private PeristedChunkLoadQueue cacheLoadQueue;
        #endregion

        #region Constants
        private const string HTML_PARAM_HREF = "href";
        private const string HTML_PARAM_XLINK_HREF = "xlink:href";
        private const string HTML_PARAM_SRC = "src";
        private const string HTML_PARAM_HEIGHT = "height";
        private const string HTML_PARAM_WIDTH = "width";
        private const string HTML_PARAM_STYLE = "style";

        private const string TAG_HTML = "html";
        private const string TAG_LINK = "link";
        private const string TAG_HEAD = "head";
        private const string TAG_BODY = "body";
        private const string TAG_IMG = "img";
        private const string TAG_A = "a";
        private const string TAG_TABLE = "table";
        private const string TAG_TR = "tr";
        private const string TAG_DIV = "div";
        private const string TAG_UL = "ul";
        private const string TAG_LI = "li";
        private const string TAG_SVG = "svg";
        private const string TAG_P = "p";
        private const string TAG_TITLE = "title";
        private const string TAG_SVG_IMAGE = "image";

        private const string TABLE_ROW_STYLE_TEMPLATE = "word-wrap: break-word !important;";

        /// <summary>
        /// Attribute that stores an element's offset in the original chapter, taken from the
        /// parser's iChunkOffset. It is written on list items, rows, divs, images and placeholder
        /// words.
        /// </summary>
        private const string FP_ATR = "fp";
        private const string FP_WRAPPER_CSS = "lgm-fp";
        private const string ATR_ID = "id";
        /// <summary>
        /// Id of the spacer div that GetContentDivEnd appends after the content, so the final page
        /// is padded to a full page height.
        /// </summary>
        private const string LAST_PAGE_WORKAROUND_ID = "last-page-fix";

        /// <summary>
        /// StripContent finds the end of the content by the first occurrence of this exact literal,
        /// so it must match character for character, case included.
        /// </summary>
        private const string BODY_END_TAG = "</body>";

        /// <summary>
        /// Set to true on images written without inline data; such images carry a placeholder src
        /// and their archive path in epub-src.
        /// </summary>
        internal const string LAZY_IMAGE_ATTR = "lazy-image";
        private const string ATR_IMG_ALT = "alt";

        /// <summary>
        ///  HACK: avoid refactoring... those vars should be a part of ProcessedChapter or inner state...
        /// </summary>
        private int lastImageHeight;
        #endregion

        /// <summary>
        /// Id of the wrapper div written by GetContentDivStart; the CSS in AppendPaginationCss
        /// targets it through CONTENT_SELECTOR.
        /// </summary>
        private const string CONTENT_DIV_ID = "content";
        /// <summary>
        /// Used only as a CSS selector for the element with id lgm-divider, in the colour rules of
        /// AppendNightModeCss.
        /// </summary>
        private const string FIXER_DIV_ID = "lgm-divider";

        private const string CONTENT_SELECTOR = "#" + CONTENT_DIV_ID;
        private const string FIXER_SELECTOR = "#" + FIXER_DIV_ID;
        /// <summary>
        /// Matches CSS class selectors: a dot, an optional hyphen, a letter or underscore, then
        /// name characters. For example, '.chapter-title' in 'p.chapter-title {' yields
        /// chapter-title once the dot is dropped.
        /// </summary>
        private static readonly Regex CssClassRegex = new Regex(@"\.-?[_a-zA-Z]+[_a-zA-Z0-9-]*");
        /// <summary>
        /// Matches a whole background or background-color declaration, including its terminating
        /// ';' or '}'. For example, replacing matches with nothing turns
        /// 'p{background:#fff;color:red}' into 'p{color:red}'.
        /// </summary>
        private static readonly Regex backgroundRegex = new Regex(@"background(\-color)?\s*:\s*[^;}]+(;|})");
        /// <summary>
        /// Detects a &lt;style&gt; element in head content and captures the text up to the next
        /// '&lt;'. ClearSideMargins uses only whether it matches.
        /// </summary>
        private static readonly Regex _headStyleRegEx = new Regex(@"<(\s)*style[^>]*>(?<style_content>[^<]*)");
        /// <summary>
        /// Captures the declarations inside the first 'body { ... }' rule, up to the first closing
        /// brace.
        /// </summary>
        private static readonly Regex _bodyStyleRegex = new Regex(@"body(\s)*{(?<body_content>[^}]*)}");
        /// <summary>
        /// Captures each margin-left or margin-right declaration in a body rule, with side and
        /// value groups, up to the next ';' or '}'.
        /// </summary>
        private static readonly Regex _bodyStyleSideMarginRegex = new Regex(@"margin-(?<side>(left|right))[^\:]*[:](?<value>[^;}]*)");

        /// <summary>
        /// Gets single config instance.
        /// </summary>
        public abstract HtmlWrapperConfig CreateDefaultConfig();

        /// <summary>
        /// Gets the image bound decoder.
        /// </summary>
        protected abstract IImageBoundDecoder<T> Decoder { get; }

        private static HTMLparser ParserInstance
        {
            get
            {
                // The parser is created once per process under a lock. The getter hands out the
                // shared instance without holding the lock; its callers hold parserLock while they
                // use it.
                lock (parserLock)
                {
                    if (parserSingleton == null)
                    {
                        // bKeepRawHTML keeps each chunk's original markup in oHTML, which WrapHtml
                        // copies to the output whenever appendHtml stays true. Entity decoding
                        // hands text to the word splitter as characters.
                        parserSingleton = new HTMLparser
                                              {
                                                  bAutoExtractBetweenTagsOnly
                                                      = false,
                                                  bAutoKeepComments = false,
                                                  bAutoKeepScripts = false,
                                                  bCompressWhiteSpaceBeforeTag
                                                      = true,
                                                  bKeepRawHTML = true,
                                                  bDecodeEntities = true,
                                                  bDecodeMiniEntities = true
                                              };
                        parserSingleton.SetChunkHashMode(false);
                        // Input is handled as UTF-8; WrapHtml passes p.oEnc on to the word
                        // splitter.
                        parserSingleton.SetEncoding(Encoding.UTF8);
                    }
                }

                return parserSingleton;
            }
        }

        /// <summary>
        /// Base ctor for all descendants
        /// </summary>
        /// <param name="epub">
        /// The epub.
        /// </param>
        /// <param name="colors"></param>
        /// <param name="resProvider"></param>
        protected ChapterProcessor(EpubContainer epub, IEpubColorConfig colors,
                                   IStaticResourcesProvider resProvider,
                                   IMD5HashCalculator hashCalc, ISimpleIO io, IWordSplitStrategy wordSplit)
        {
            // Only resProvider, hashCalc and io are checked. colors and wordSplit may be null:
            // WrapHtml falls back to DefaultWordSplit, and every colour check tests epubColors for
            // null.
            if (resProvider == null)
            {
                throw new ArgumentNullException("resProvider");
            }
            if (hashCalc == null)
            {
                throw new ArgumentNullException("hashCalc");
            }
            if (io == null)
            {
                throw new ArgumentNullException("io");
            }
            this.epub = epub;
            this.resProvider = resProvider;
            this.hashCalc = hashCalc;
            this.io = io;
            this.wordSplit = wordSplit;
            // Both caches receive this processor. The persistent cache is bound to the epub's
            // Issue together with the hash calculator and IO used for its files.
            cacheLoadQueue = new PeristedChunkLoadQueue(this);
            hardCache = new PersistentChapterCache(this, epub, epub.Issue,
                                                   hashCalc, io);

            UseFileCache = true;

            epubColors = colors;

            CssOptions = new CssParserOptions();

            // Background CSS rules are stripped whenever custom epub colours are active; Configure
            // later also turns this on for night mode.
            CssOptions.RemoveBackgroundRules =
                epubColors != null && !epubColors.UseDefault;

            RemoveNewLines = false;
            UseCssFixedWorkaround = true;
            MatchDeviceDpi = false;
            OptimizeMemory = true;
            MaxInlinedImages = 3;
            MaxImagesLoadedInBrowser = 3;
            EnableMemoryCache = true;
            CompressEmptyDivs = true;
            IgnoredInvalidTagClosures = true;

            // Configure(null) installs the default config from the abstract CreateDefaultConfig.
            // Since no config existed yet, it fires with ConfigChageType.None, though no handler
            // can be attached during construction.
            Configure(null);
        }

        /// <summary>
        /// The add custom font.
        /// </summary>
        /// <param name="font">
        /// The font.
        /// </param>
        public void AddCustomFont(AbstractCustomFont font)
        {
            // Fonts added here are declared at the top of the paging CSS and can be selected by
            // name through config.FontFace.
            customFonts.AddFont(font);
        }

        /// <summary>
        /// Gets a CSS font family applying to the font with the specified name. Return NULL if no such custom
        /// font is found
        /// </summary>
        public string GetFontFamily(string name)
        {
            // Looks the name up in the same repository that AppendPaginationCss consults when
            // mapping config.FontFace to a CSS family.
            var font = customFonts.GetFontByName(name);
            return font == null ? null : font.FontFamily;
        }

        #region Public properties
        /// <summary>
        /// Gets or sets a value indicating whether remove new lines chars.
        /// </summary>
        public bool RemoveNewLines { get; set; }

        /// <summary>
        /// If true, some values of css pseudo selectors will be changed to improve UI behaviour.
        /// </summary>
        public bool UseCssFixedWorkaround { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether match device dpi.
        /// </summary>
        public bool MatchDeviceDpi { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use file cache.
        /// </summary>
        public bool UseFileCache { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether optimize png.
        /// </summary>
        public bool DontOptimizePng { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ignore body style.
        /// </summary>
        public bool IgnoreBodyStyle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether hack cover file.
        /// </summary>
        public bool HackCoverFile { get; set; }

        /// <summary>
        /// Gets the CSS options.
        /// </summary>
        public CssParserOptions CssOptions { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether optimize memory.
        /// </summary>
        public bool OptimizeMemory { get; set; }

        /// <summary>
        /// Gets or sets the max images to be inlined into Base64 encoded chapter content (rest of them will be loaded asynchronously in JS).
        /// This directly affects chapter data size (the larger number of images, the larger chunk of data is generated)
        /// </summary>
        public int MaxInlinedImages { get; set; }

        /// <summary>
        /// Gets or sets the max images to be loaded inside a browser. Set it <= 0 to disable this feature.
        /// </summary>
        public int MaxImagesLoadedInBrowser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to reprocess or not on chapter load
        /// </summary>
        public bool ReprocessOnChapterLoad { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to store or not the processed chapter in the memory cache
        /// </summary>
        public bool EnableMemoryCache { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether compress empty divs.
        /// </summary>
        public bool CompressEmptyDivs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to make parser failsafe when it detects any re-invalid re-closure
        /// </summary>
        public bool IgnoredInvalidTagClosures { get; set; }

        /// <summary>
        /// Gets or sets max bytes in a single chunk. This value defines minimal
        /// boundary for step-splitting algorithm. Minimal amount of data per 
        /// chunk can not be lesser than MaxBytesInSingleChunk.
        /// </summary>
        public int MaxBytesInSingleChunk
        {
            get
            {
                return maxHtmlSizeInSingleChunk;
            }
            set
            {
                // Only positive values are accepted. WrapHtml compares the body markup counted
                // since the last chunk split against this limit.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                maxHtmlSizeInSingleChunk = value;
            }
        }

        /// <summary>
        /// Gets or sets max chunk size. Chunk is never larger than this value, 
        /// even if internal algorithm tries to merge two consecutive chunks.
        /// </summary>
        public int MaxChunkSize
        {
            get
            {
                return maxTotalChunkLen;
            }
            set
            {
                // Only positive values are accepted. WrapHtml splits at any close tag once the
                // chunk buffer holds more than this many characters.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                maxTotalChunkLen = value;
            }
        }

        /// <summary>
        /// Ff true, all html content exluding actual chapter content 
        /// between &lt;html&gt; and &lt;body&gt; is stripped
        /// during chapter processing
        /// </summary>
        public bool StripContentBeforeHtmlStart { get; set; }


        #endregion
        #region Private methods
        /// <summary>
        /// The locate cover.
        /// </summary>
        private void LocateCover()
        {
            // if we already found a cover then return.
            if (this.coverHtmlFound)
            {
                // coverHtmlFound is set only when a cover retriever exists, so with no retriever
                // the lookup is repeated on every cover-hack WrapHtml call.
                return;
            }

            // get a cover finder class.
            var coverFinder = this.epub.CreateCoverRetriever();

            // try to find in the cover in the epub doc.
            if (coverFinder != null)
            {
                // Returns the cover page item, plus the cover image item through the out
                // parameter; WrapHtml treats a null in either as no cover.
                this.coverHtml = coverFinder.FindCoverHtml(out this.coverImage);

                // prevent re-checking.
                this.coverHtmlFound = true;
            }
        }
        #endregion

        /// <summary>
        /// Occurs when system configuration changes
        /// </summary>
        public event Action<ConfigChangedEventArgs> OnConfigurationChanged;

        /// <summary>
        /// Fires the configuration change event
        /// </summary>
        private void FireConfigChangedEvent(ConfigChageType type)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate. Every caller invokes this while holding sync,
            // so handlers run under that lock.
            var del = OnConfigurationChanged;
            if (del != null)
            {
                var args = new ConfigChangedEventArgs { Type = type };
                del(args);
            }
        }

        #region IHtmlWrapper Members
        /// <summary>
        /// Gets effective content width  using the current config
        /// </summary>
        public int EffectiveContentWidth
        {
            get
            {
                lock (sync)
                {
                    var cfg = CurrentConfig;
                    return GetEffectiveWidth(cfg);
                }
            }
        }

        /// <summary>
        /// Gets effective content width using the specified config
        /// </summary>
        public int GetEffectiveWidth(HtmlWrapperConfig cfg)
        {
            // Width minus a side margin on both sides, e.g. PageWidth 600 and SideMargin 20 give
            // 560 px. The height counterpart does not subtract top and bottom margins.
            return cfg.PageWidth - 2 * cfg.SideMargin;
        }

        /// <summary>
        /// Gets effective height using the current config
        /// </summary>
        public int EffectiveContentHeight
        {
            get
            {
                lock (sync)
                {
                    var cfg = CurrentConfig;
                    return GetEffectiveHeight(cfg);
                }
            }
        }

        /// <summary>
        /// Gets effective height using the specified config
        /// </summary>
        public int GetEffectiveHeight(HtmlWrapperConfig cfg)
        {
            // Returns the full page height; callers that size images subtract 2 * TopBottomMargin
            // themselves.
            return cfg.PageHeight;
        }

        /// <summary>
        /// Gets the current system wrapper config
        /// </summary>
        public HtmlWrapperConfig CurrentConfig
        {
            get
            {
                lock (sync)
                {
                    // Lazily creates the default config on first read. Each Update method repeats
                    // this check so it can mutate a config even if none was read yet.
                    if (config == null)
                    {
                        config = CreateDefaultConfig();
                    }
                    return config;
                }
            }
        }

        /// <summary>
        /// Configures wrapper, providing new specified config.
        /// </summary>
        public void Configure(HtmlWrapperConfig cfg)
        {
            lock (sync)
            {
                // A null argument means a reset to the defaults.
                HtmlWrapperConfig useconfig = (cfg == null)
                                                  ? CreateDefaultConfig()
                                                  : cfg;

                // No event is raised when the new config equals the current one, so repeating an
                // identical Configure call changes nothing.
                if (useconfig.Equals(config))
                {
                    return;
                }

                // Flags are combined only when a previous config exists, so the first Configure
                // fires with None. A difference in any field not compared below still replaces the
                // config but raises None as well.
                ConfigChageType changeType = ConfigChageType.None;
                // was there a config before
                if (config != null)
                {
                    if (config.NightMode != useconfig.NightMode)
                    {
                        changeType |= ConfigChageType.NightMode;
                    }
                    // A difference in any of the four colour fields sets the Colors flag once;
                    // e.g. changing only HighlightColor yields Colors alone.
                    if (config.NightModeBackground
                            != useconfig.NightModeBackground
                        || config.NightModeForeground
                            != useconfig.NightModeForeground
                        || config.HighlightColor != useconfig.HighlightColor
                        || config.UseDefaultColors != useconfig.UseDefaultColors)
                    {
                        changeType |= ConfigChageType.Colors;
                    }
                    if (config.FontFace != useconfig.FontFace
                        || config.FontSize != useconfig.FontSize
                        || config.FontBold != useconfig.FontBold)
                    {
                        changeType |= ConfigChageType.Font;
                    }
                    if (config.PageHeight != useconfig.PageHeight
                        || config.PageWidth != useconfig.PageWidth)
                    {
                        changeType |= ConfigChageType.ScreenSize;
                    }
                    if (config.SideMargin != useconfig.SideMargin)
                    {
                        changeType |= ConfigChageType.SideMargins;
                    }
                    if (config.TopBottomMargin != useconfig.TopBottomMargin)
                    {
                        changeType |= ConfigChageType.TopBottomMargins;
                    }
                    if (config.Align != useconfig.Align)
                    {
                        changeType |= ConfigChageType.Align;
                    }
                    if (config.LineSpacing != useconfig.LineSpacing)
                    {
                        changeType |= ConfigChageType.LineSpacing;
                    }
                }
                // The new config object is kept by reference. Later Update calls mutate it in
                // place, so any caller still holding it sees those changes.
                config = useconfig;
                // Night mode or active custom epub colours both require background rules to be
                // stripped from inlined CSS; this is recomputed on every effective change.
                CssOptions.RemoveBackgroundRules =
                    config.NightMode
                    || epubColors != null && !epubColors.UseDefault;
                // Fired inside the sync lock, after the new config and CSS options are in place.
                FireConfigChangedEvent(changeType);
            }
        }

        /// <summary>
        /// Tries to update screen size.
        /// </summary>
        /// <returns>True if current config was successfully updated to reflect new screen size</returns>
        public virtual bool UpdateScreenSize(int w, int h)
        {
            lock (sync)
            {
                if (config == null)
                {
                    config = CreateDefaultConfig();
                }
                // Returns false without an event when the size is unchanged. Otherwise it mutates
                // the current config in place and raises only ScreenSize.
                if (w == config.PageWidth && h == config.PageHeight)
                {
                    return false;
                }
                config.PageHeight = h;
                config.PageWidth = w;
                FireConfigChangedEvent(ConfigChageType.ScreenSize);

                return true;
            }
        }

        /// <summary>
        /// Updates the specified font config
        /// </summary>
        /// <param name="size">Font size in pt</param>
        /// <param name="name">Font name, should be a part (or full) of font-family identifier</param>
        /// <param name="bold">True if font is crusualy bold</param>
        /// <returns>True if config was changed due to new font settings</returns>
        public bool UpdateFont(int size, string name, bool bold)
        {
            lock (sync)
            {
                if (config == null)
                {
                    config = CreateDefaultConfig();
                }
                // Name, size and bold are compared together; any difference rewrites all three and
                // raises Font.
                if (config.FontFace == name && config.FontSize == size
                    && config.FontBold == bold)
                {
                    return false;
                }
                config.FontSize = size;
                config.FontFace = name;
                config.FontBold = bold;
                FireConfigChangedEvent(ConfigChageType.Font);

                return true;
            }
        }

        /// <summary>
        /// Updates margins size
        /// </summary>
        /// <param name="top">top/bottom margin length in pixels</param>
        /// <param name="side">side margin length in pixels</param>
        public virtual bool UpdateMargins(int top, int side)
        {
            lock (sync)
            {
                if (config == null)
                {
                    config = CreateDefaultConfig();
                }
                // A change in either margin raises both margin flags together.
                if (config.SideMargin == side && config.TopBottomMargin == top)
                {
                    return false;
                }
                config.SideMargin = side;
                config.TopBottomMargin = top;
                FireConfigChangedEvent(ConfigChageType.TopBottomMargins
                                       | ConfigChageType.SideMargins);

                return true;
            }
        }

        /// <summary>
        /// Updates night mode flag
        /// </summary>
        /// <param name="night">True if generated document should be night mode, false otherwise</param>
        public virtual bool UpdateNightMode(bool night)
        {
            lock (sync)
            {
                if (config == null)
                {
                    config = CreateDefaultConfig();
                }
                if (night == config.NightMode)
                {
                    return false;
                }
                config.NightMode = night;
                // Uses the same background-stripping rule as Configure, re-evaluated here because
                // night mode is part of it.
                CssOptions.RemoveBackgroundRules =
                    config.NightMode
                    || epubColors != null && !epubColors.UseDefault;
                FireConfigChangedEvent(ConfigChageType.NightMode);

                return true;
            }
        }
        #endregion

        /// <summary>
        /// Hook for subclasses to supply the raw chapter markup; the base class returns
        /// Chapter.GetRawContent.
        /// </summary>
        protected virtual string GetChapterContent(Chapter c)
        {
            var watch = new Stopwatch();
            watch.Start();
            var content = c.GetRawContent();
            watch.Stop();
            return content;
        }

        /// <summary>
        /// Performs basic content wrapping
        /// </summary>
        public ProcessedChapter Process(IChapter c, int initPos)
        {
            // The interface overload casts to Chapter, so any other IChapter implementation throws
            // InvalidCastException here.
            return Process((Chapter)c, initPos);
        }

        /// <summary>
        /// Performs basic content wrapping
        /// </summary>
        public ProcessedChapter Process(Chapter c, int initPos)
        {
            // The whole lookup-and-build runs under the processedCache lock, so concurrent
            // requests are handled one at a time. Locks are always taken in the order
            // processedCache, parserLock, sync.
            lock (processedCache)
            {
                if (EnableMemoryCache && processedCache.ContainsKey(c.ZipPath))
                {
                    var cache = processedCache[c.ZipPath];
                    // The weak reference lets the garbage collector drop processed chapters;
                    // IsAlive plus the null check on Target cover a collection between the two
                    // reads.
                    if (cache.IsAlive)
                    {
                        var cachedEntry = (ProcessedChapter)cache.Target;
                        if (cachedEntry != null)
                        {
                            // With ReprocessOnChapterLoad, a memory-cached chapter is laid out
                            // again with the current config before being returned.
                            if (ReprocessOnChapterLoad)
                            {
                                HtmlWrapperConfig usecfg = null;
                                lock (sync)
                                {
                                    usecfg = config;
                                }
                                GetEffectiveHeight(usecfg);
                                GetEffectiveWidth(usecfg);
                                cachedEntry.Reprocess();
                            }
                            return cachedEntry;
                        }
                    }
                }

                // try to read from file cache
                if (UseFileCache && hardCache.IsProcessedChapterCached(c))
                {
                    ProcessedChapter ch = TryLoadFromCache(c, initPos, false);
                    if (ch != null)
                        return ch;
                }

                string content = GetChapterContent(c);
                ProcessedChapter result;
                // The parse holds parserLock because WrapHtml drives the shared parser instance.
                lock (parserLock)
                {
                    result = WrapHtml(c, content, false, false);
                }

                if (EnableMemoryCache)
                {
                    // Only a weak reference is stored, so memory pressure can evict the entry; the
                    // next call then falls back to the file cache or a reparse.
                    processedCache[c.ZipPath] = new WeakReference(result);
                }

                // cache on hd
                if (UseFileCache)
                {
                    // The disk write runs on a thread-pool task that the caller does not wait for.
                    // CacheOnHd removes partly written files if either step fails.
                    var data = new object[] { c, result };
                    Task.Run(() => CacheOnHd(data));
                }

                return result;
            }
        }

        // returns null if nothing found in intermediate cache
        private ProcessedChapter TryLoadFromCache(Chapter c, int initPos, bool chapterOnly)
        {
            ProcessedChapter res = null;
            try
            {
                // should not fail at all, but just in case
                if (!hardCache.ReadCachedChapter(c))
                    return null;

                // Head-only requests get a ProcessedChapter with a zero script length as a
                // non-null success marker; ParseHead only tests it for null.
                if (chapterOnly)
                    return new ProcessedChapter(this, c, 0);

                res = hardCache.ReadCachedProcessedChapter(c);
                // Cached chunks were laid out for the dimensions stored with them. If the current
                // effective size differs, positions are recomputed around initPos before any chunk
                // is loaded.
                if (res != null)
                {
                    // cached chapter is corrupted (.. dims mismatch?)
                    // reprocess
                    if (res.ProcessedHeight != this.EffectiveContentHeight ||
                        res.ProcessedWidth != this.EffectiveContentWidth)
                    {
                        res.ReprocessPosition(initPos);
                    }

                    // load chapter chunk with input pos
                    ((PersistedChapterChunk)res.GetChunkForPosition(initPos)).LoadHtml();

                    // load all other chunks (using queue)
                    cacheLoadQueue.EnqueueLoadAll(res, initPos);

                    // out
                    processedCache[c.ZipPath] = new WeakReference(res);
                    // By now the chunk holding initPos has been loaded synchronously, the
                    // remaining chunks are queued for background loading, and a weak reference is
                    // stored in the memory cache.
                    return res;
                }

                // If the chapter read succeeded but no processed chapter came back, null is
                // returned as is and the cache is not cleared.
                return res;
            }
            catch (Exception)
            {
                // Any exception while reading counts as a corrupt cache. The result is discarded
                // and, below, the chapter's cache files are deleted so the next call reparses.
                res = null;
            }

            if (res == null)
            {
                // cannot load for some reason
                PersistentChapterCache.ClearChapterCache(c, epub.Issue, hashCalc, io);
            }

            return res;
        }

        private void CacheOnHd(object o)
        {
            // Receives the chapter and its processed result packed as an object array by Process.
            // The processed form is saved only if saving the chapter succeeded. A false from
            // either step becomes an exception, so a single catch deletes whatever was written.
            var data = (object[])o;
            var chap = (Chapter)data[0];
            var processed = (ProcessedChapter)data[1];
            try
            {
                var watch = new Stopwatch();
                watch.Start();
                var cacheChapter = false;
                if (hardCache.CacheChapter(chap))
                {
                    cacheChapter = hardCache.CacheProcessedChapter(processed);
                }

                if (!cacheChapter)
                {
                    throw new PersistentCacheException("cache failed, rollback");
                }
                watch.Stop();
            }
            catch (Exception)
            {
                // remove saved files   
                PersistentChapterCache.ClearChapterCache(chap, epub.Issue, hashCalc, io);
            }
        }

        // fast
        public void ParseHead(Chapter c)
        {
            // Returns at once when an earlier full or head-only parse already produced the head
            // data for this chapter.
            if (c.HeadIsParsed)
            {
                return;
            }

            // get from file cache - instantly
            if (UseFileCache && TryLoadFromCache(c, 0, true) != null)
            {
                // A chapter record found in the file cache counts as a parsed head, so no parser
                // work is done.
                return;
            }

            string content = GetChapterContent(c);
            // this is quite fast operation
            lock (parserLock)
            {
                // stopAfterHead ends the parse at </head>, and parseOnly stops raw chunk markup
                // from being copied. Inlined CSS and scripts are still written to the buffer and
                // become the head content. The chapter's Css list is filled on this pass, while
                // Scripts is filled only by a full parse.
                WrapHtml(c, content, true, true);
            }
        }

        /// <summary>
        /// Strips all content outside the html-body-content div
        /// </summary>
        public string StripContent(string html)
        {
            // Returns the markup after the content div start tag. Both the start tag and </body>
            // must be present, or ArgumentException is thrown.
            string bs = GetContentDivStart();
            int start = html.IndexOf(bs);
            if (start == -1)
                throw new ArgumentException("no content tag");

            int end = html.IndexOf(BODY_END_TAG);
            if (end == -1)
                throw new ArgumentException("no body end tag");

            // Moves the end back 3 + 3 = 6 characters from where </body> starts; the substring
            // runs from just after the start tag to that point.
            end -= TAG_DIV.Length + 3; //</div>\r\n

            return html.Substring(start + bs.Length, end - start - bs.Length);
        }

        /// <summary>
        /// Gets HTML for content div start tag
        /// </summary>
        public string GetContentDivStart()
        {
            // Produces <div id='content'> followed by CRLF. StripContent searches for exactly this
            // string, so the quoting and the line break must stay in step.
            return string.Format("<{1} id='{0}'>\r\n", CONTENT_DIV_ID, TAG_DIV);
        }

        /// <summary>
        /// Gets HTML for content div end tag
        /// </summary>
        public string GetContentDivEnd()
        {
            // The spacer's height is CurrentConfig.PageHeight, read under sync, e.g. 800 px for an
            // 800 px page; it is the full page height, not the effective height.
            var sb = new StringBuilder();
            sb.AppendFormat("</{0}>", TAG_DIV);
            // workaround the last, incomplete page at the end
            sb.AppendFormat("<{0} id='{1}' style='height:{2}px' />", TAG_DIV,
                            LAST_PAGE_WORKAROUND_ID, CurrentConfig.PageHeight);
            return sb.ToString();
        }

        ///<summary>
        /// How many bytes will take the whole javascript source (jquery + paging)
        ///</summary>
        public int PaginationScriptsLen
        {
            get
            {
                // Sum of the jQuery and paging-script lengths reported by the resource provider.
                // WrapHtml passes it to ProcessedChapter and adds it to the output buffer's
                // initial capacity.
                return resProvider.GetJQueryLength() + resProvider.GetPagingScriptLength();
            }
        }

        #region Protected moved methods
        /// <summary>
        /// Performs the basic html wrapping work
        /// </summary>
        private ProcessedChapter WrapHtml(Chapter c, string original, bool stopAfterHead,
                                          bool parseOnly)
        {
            var watch = new Stopwatch();
            watch.Start();
            var webClock = new Stopwatch();

            // The cover hack replaces the cover page's markup with the resource provider's default
            // cover page, pointing at the cover image by a path relative to the cover page.
            if (HackCoverFile)
            {
                this.LocateCover();

                // did we find a cover.
                bool isCover = this.coverHtml != null && this.coverImage != null
                               && c.ZipPath == this.coverHtml.ArchivePath;

                if (isCover)
                {
                    // make the image source relative to the its location
                    string imageSource = this.coverHtml.MakePathRelativeTo(this.coverImage);
                    original = this.resProvider.GetDefaultCoverHtml(imageSource);
                }
            }

            // The config reference is copied under sync and used for the whole parse. The Update
            // methods mutate that same object, so a change made mid-parse can still show up.
            HtmlWrapperConfig cfg = null;
            lock (sync)
            {
                cfg = config;
            }

            ProcessedChapter result = new ProcessedChapter(this, c, PaginationScriptsLen);

            int pageHeight = GetEffectiveHeight(cfg);
            int pageWidth = GetEffectiveWidth(cfg);
            result.UpdateProcessedDimensions(pageWidth, pageHeight);

            // Initial capacity is the script length plus 8 * MaxBytesInSingleChunk, e.g. 8 * 32768
            // = 262144 extra characters with the defaults.
            var sb = new StringBuilder(PaginationScriptsLen + 8 * maxHtmlSizeInSingleChunk);
            // it helps to avoid unnecessary mem allocations and spped up the process
            // - no big arrays AFAIK

            var p = ParserInstance;
            // we do not hold reference to inputHtml string, since ParserInstance is singleton
            // and can hold it forever otherwise.
            // p.bKeepRawHTML is true by default, and keeps large chunk of memory occupied
            // until another Init. So we can workaround this by using single Init for SAX approach
            p.Init(original);
            HTMLchunk chunk = null;

            // startedOutput turns true at <html> and gates output when StripContentBeforeHtmlStart
            // is set. continueCollectingTags is true only between <body> and </body>, where word
            // splitting, tag tracking and chunk cutting happen.
            bool startedOutput = false;
            bool continueProcessing = true;
            bool continueCollectingTags = false;
            // work sizes
            int wordsCount = 0;
            int chunkWordsCount = 0;
            int imagesCount = 0;
            int tablesCount = 0;
            // softBreak drops to 0 at each div open tag, becomes 1 at any other open tag and grows
            // by each text length. A </div> seen while it is still 0 marks a div with no nested
            // element or text, which the div handling below rewrites or drops.
            int softBreak = 0;
            // div1hack holds the last open div's markup, with its buffer position and source
            // offset in the next two variables. divlast and lastDivEndLength remember the last div
            // written, so identical empty divs can be collapsed.
            string div1hack = null;
            int div1chunkoffset = 0;
            int div1beforeaddsize = 0;
            int lastDivEndLength = 0;
            string divlast = null;

            // Source offset of the first element in the current chunk, taken from the first open
            // tag after a split. chunkHeight sums image heights in pixels and is divided by the
            // page height when the chunk is closed.
            int firstWordInChunkOffset = 0;
            float chunkHeight = 0;

            int contentBytesInChunk = 0;

            // Parallel stacks of the names and full opening markup of body tags. At a split, the
            // names supply the closing tags and the markup reopens the same nesting at the start
            // of the next chunk.
            var openedTagNames = new List<string>();
            var lastOpenedTags = new List<string>();
            bool breakFragment = false;
            // Characters of all parser chunks seen inside the body since the last split. This
            // count, not the buffer length, is compared with MaxBytesInSingleChunk.
            int nextChunkContentByteCount = 0;
            // Word wrapper markup uses short <w> elements when OptimizeMemory is on and <span>
            // otherwise. Each carries the lgm-fp class and is left open at fp=' for the splitter
            // to complete.
            string startTag = "<" + (OptimizeMemory ? "w" : "span") + " class='lgm-fp' fp='";
            string endTag = "</" + (OptimizeMemory ? "w" : "span") + ">";
            // A configured strategy is shared, and its wrapper tags are overwritten on every call;
            // without one, a DefaultWordSplit is built per call.
            var data = this.wordSplit;
            if (data != null)
            {
                data.TagWrapperBegin = startTag;
                data.TagWrapperEnd = endTag;
            }
            else
            {
                data = new DefaultWordSplit(startTag, endTag);
            }

            // for optimizing html sae
            TextSplitResult wordSplitsResult = TextSplitResult.Zero;
            // The last word with soft hyphens written by the splitter, and its index in the
            // buffer. It is cleared at every open or close tag, so it is used only when a </p> or
            // plain </div> directly follows the text.
            string savedShyWord = null;
            int savedShyWordOffset = -1;

            // One pass over the parser's chunks; continueProcessing turns false after </head> for
            // head-only parses.
            while (continueProcessing && (chunk = p.ParseNext()) != null)
            {
                // Raw chunk markup is copied at the end of the loop body unless a case below
                // clears appendHtml. Nothing raw is copied before <html> when
                // StripContentBeforeHtmlStart is set. In parseOnly mode only the <html> tag is
                // still copied, because that case sets appendHtml back to true.
                var appendHtml = (!parseOnly) &&
                                 (!StripContentBeforeHtmlStart || startedOutput);
                // could be anything for head only parse, drop it all
                // also - do not output anything if only header is needed
                if (RemoveNewLines)
                {
                    // Replaces CRLF, lone CR and LF each with a single space, so 'a\r\nb' becomes
                    // 'a b' rather than 'a  b'.
                    chunk.oHTML =
                        new StringBuilder(chunk.oHTML).Replace
                            ("\r\n", " ").Replace("\r",
                                                        " ").Replace(
                                                            "\n", " ").
                            ToString();
                }

                switch (chunk.oType)
                {
                    case HTMLchunkType.Script:
                        // Only external scripts are handled: their source is inlined into a
                        // <script> element and the original tag is dropped. The script item is
                        // recorded on the chapter only on a full first parse.
                        string scriptUrl = chunk.GetParamValue(HTML_PARAM_SRC);
                        if (!string.IsNullOrEmpty(scriptUrl))
                        {
                            appendHtml = false;
                            scriptUrl = RemoveQuery(scriptUrl);
                            // If the file cannot be read, the tag is still dropped, leaving no
                            // script at all.
                            if (InlineJavascript(c, scriptUrl, sb) && !c.HeadIsParsed && !stopAfterHead)
                            {
                                var scriptItem = epub.GetItemByRelativePath(c, scriptUrl);
                                if (scriptItem != null)
                                {
                                    c.Scripts.Add(scriptItem);
                                }
                            }
                        }
                        break;
                    case HTMLchunkType.OpenTag:
                        // Any open tag ends the soft-hyphen tracking and marks the current div as
                        // having content.
                        savedShyWordOffset = -1;
                        savedShyWord = null;
                        softBreak = 1;
                        // svg wrapper tags are dropped, but an <image> inside is still handled
                        // below and written as an <img>.
                        if (chunk.sTag == TAG_SVG)
                        {
                            appendHtml = false;
                            break;
                        }
                        string imgUrl;
                        // Anchors support
                        string attrVal = chunk.GetParamValue(ATR_ID);
                        // Every element id is recorded as an anchor at its source offset, whether
                        // or not the element itself is output.
                        if (!string.IsNullOrEmpty(attrVal))
                        {
                            c.AddAnchor(attrVal, chunk.iChunkOffset);
                        }

                        // Flagment support
                        if (breakFragment)
                        {
                            // First open tag after a split: the new chunk starts at this tag's
                            // offset and begins by reopening every enclosing tag saved in
                            // lastOpenedTags.
                            firstWordInChunkOffset = chunk.iChunkOffset;
                            breakFragment = false;
                            foreach (string tmpfrag in lastOpenedTags)
                            {
                                sb.Append(tmpfrag);
                            }
                        }

                        // Inside the body, every element that is not self-closing is pushed onto
                        // both stacks before the tag-specific handling below.
                        bool containsBody = continueCollectingTags &&
                                            !chunk.IsInstantCloseTag();
                        if (containsBody)
                        {
                            openedTagNames.Add(chunk.sTag);
                            lastOpenedTags.Add(chunk.oHTML);
                        }
                        switch (chunk.sTag)
                        {
                            case TAG_HTML:
                                // startedOutput lets output begin when StripContentBeforeHtmlStart
                                // is on; setting appendHtml keeps the <html> tag itself.
                                startedOutput = true;
                                appendHtml = true;
                                break;
                            case TAG_A:
                                // Links are collected only on the first parse. Each href that
                                // resolves to a chapter of the book is added once to c.Links.
                                if (c.HeadIsParsed)
                                {
                                    break;
                                }
                                imgUrl = chunk.GetParamValue(HTML_PARAM_HREF);
                                if (string.IsNullOrEmpty(imgUrl))
                                {
                                    break;
                                }
                                var linkTo = epub.GetChapterByRelativePath(c,
                                                                           RemoveQuery
                                                                               (imgUrl)) as
                                             Chapter;
                                if (linkTo == null
                                    || c.Links.Contains(linkTo))
                                {
                                    break;
                                }
                                c.Links.Add(linkTo);
                                break;
                            case TAG_UL:
                            case TAG_LI:
                                // List elements are rebuilt by hand with an fp attribute holding
                                // the source offset, and each counts as one word; e.g. <li
                                // class='x'> at offset 512 becomes <li class='x' fp='512'>.
                                appendHtml = false;
                                wordsCount++;
                                chunkWordsCount++;
                                chunk.AddParam(FP_ATR,
                                               chunk.iChunkOffset.ToString());
                                sb.AppendFormat("<{0}", chunk.sTag);
                                for (int i = 0; i < chunk.iParams; i++)
                                {
                                    sb.AppendFormat(" {0}='{1}'",
                                                    chunk.sParams[i],
                                                    chunk.sValues[i]);
                                }
                                if (chunk.IsInstantCloseTag())
                                {
                                    sb.Append("/>");
                                    break;
                                }
                                sb.Append(">");
                                break;
                            case TAG_LINK:
                                imgUrl = chunk.GetParamValue(HTML_PARAM_HREF);
                                if (string.IsNullOrEmpty(imgUrl))
                                {
                                    break;
                                }
                                // A link with an href is always dropped from the output. It is
                                // inlined only when its type is empty or text/css and its rel is
                                // empty or stylesheet, compared without case.
                                appendHtml = false;
                                string rel = chunk.GetParamValue("rel");
                                string type = chunk.GetParamValue("type");
                                if ((!string.IsNullOrEmpty(type) && !type.Equals("text/css", StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(rel) && !rel.Equals("stylesheet", StringComparison.OrdinalIgnoreCase)))
                                {
                                    break;
                                }
                                imgUrl = RemoveQuery(imgUrl);
                                // The stylesheet is inlined into the head buffer, and on a first
                                // parse its item is added to c.Css.
                                var css = InlineCss(c, imgUrl, sb, result);
                                if (!css || c.HeadIsParsed)
                                {
                                    break;
                                }
                                var cssItem = epub.GetItemByRelativePath(c, imgUrl);
                                if (cssItem == null)
                                {
                                    break;
                                }
                                c.Css.Add(cssItem);
                                break;
                            case TAG_BODY:
                                // A body tag that arrives before any head content was collected is
                                // rejected, so every processed chapter has a head to inline.
                                if (string.IsNullOrEmpty(result.InlinedHeadContent))
                                {
                                    throw new InvalidEpubException(
                                        "no head tag in " + result.OriginalChapter.ZipPath, null);
                                }
                                // From here on, text is word-split, tags are tracked on the stacks
                                // and chunks may be cut.
                                continueCollectingTags = true;
                                appendHtml = false;
                                // The body tag itself is not output; its class and style move to
                                // the chapter. The style is made to end with ';' before zero
                                // margin and padding are appended, e.g. 'color:red' becomes
                                // 'color:red;margin:0px !important; padding:0px !important;'.
                                if (!IgnoreBodyStyle)
                                {
                                    c.BodyClass = chunk.GetParamValue("class");
                                }
                                if (c.BodyClass == null)
                                {
                                    c.BodyClass = string.Empty;
                                }
                                if (!IgnoreBodyStyle)
                                {
                                    c.BodyStyle = chunk.GetParamValue(HTML_PARAM_STYLE);
                                }
                                if (c.BodyStyle == null)
                                {
                                    c.BodyStyle = string.Empty;
                                }
                                else if (c.BodyStyle != string.Empty
                                         && !c.BodyStyle.EndsWith(";"))
                                {
                                    c.BodyStyle += ";";
                                }

                                c.BodyStyle += "margin:0px !important; padding:0px !important;";
                                break;
                            case TAG_HEAD:
                                // Markup before <head> becomes the chapter's html start, and the
                                // buffer is emptied so it collects head content next.
                                result.ChapterHtmlStart = sb.ToString();
                                sb.Remove(0, sb.Length);
                                appendHtml = false;
                                break;
                            case TAG_IMG: //?
                            case TAG_SVG_IMAGE:
                                // imagesCount grows whether or not inlining succeeds. With
                                // MaxInlinedImages = 3, the first three image tags in the chapter
                                // carry their data and later ones become lazy placeholders.
                                int oldLen = sb.Length;
                                // inline <img/> with base64 encoded data
                                var inline = imagesCount < MaxInlinedImages; // inline images in FIRST chunk
                                // A successfully written image counts as a word and adds its
                                // fitted height to the chunk height.
                                if (InlineImage(chunk, sb, cfg, c, inline))
                                {
                                    wordsCount++;
                                    chunkWordsCount++;
                                    chunkHeight += this.lastImageHeight;
                                }

                                // update size info
                                contentBytesInChunk += (sb.Length - oldLen);

                                // Only image markup adds to contentBytesInChunk, which is stored
                                // with each chunk.
                                imagesCount++;
                                appendHtml = false;
                                break;
                            case TAG_TABLE:
                                // Self-closing tables are left as they are. A real table marks the
                                // chapter as having tables and is forced to the effective width
                                // with fixed layout.
                                if (chunk.IsInstantCloseTag())
                                {
                                    break;
                                }
                                result.OriginalChapter.HasTables = true;
                                tablesCount++;
                                chunk.RemoveParam(HTML_PARAM_WIDTH); // part of CSS now
                                var tableStyles = chunk.GetParamValue(HTML_PARAM_STYLE);
                                // The original style is kept in table-style-old, or 'empty' if
                                // there was none, before the width rule is merged. For example,
                                // PageWidth 600 and SideMargin 20 give 'width:560px !important;
                                // table-layout:fixed !important'.
                                chunk.AddParam("table-style-old",
                                               !string.IsNullOrEmpty(
                                                   tableStyles)
                                                   ? tableStyles
                                                   : "empty");
                                string tableStyle = string.Format("width:{0}px !important; table-layout:fixed !important",
                                                                  GetEffectiveWidth(cfg));
                                if (string.IsNullOrEmpty(tableStyles))
                                {
                                    chunk.AddParam(HTML_PARAM_STYLE,
                                                   tableStyle);
                                }
                                else
                                {
                                    if (!tableStyles.EndsWith(";"))
                                    {
                                        tableStyles += ";";
                                    }
                                    chunk.SetParamValue(HTML_PARAM_STYLE,
                                                        tableStyles + tableStyle, (byte)'"');
                                }
                                chunk.GenerateHTML(sb);
                                appendHtml = false;
                                break;
                            case TAG_TR:
                                // A self-closing row passes through untouched. Any other row
                                // counts as a word, gets an fp offset and has a word-wrap rule
                                // appended to its style.
                                if (chunk.IsInstantCloseTag())
                                {
                                    //double close
                                    break;
                                }
                                wordsCount++;
                                chunkWordsCount++;
                                chunk.AddParam(FP_ATR,
                                               chunk.iChunkOffset.ToString());
                                var rowStyles = chunk.GetParamValue(HTML_PARAM_STYLE);
                                if (string.IsNullOrEmpty(rowStyles))
                                {
                                    chunk.AddParam(HTML_PARAM_STYLE,
                                                   TABLE_ROW_STYLE_TEMPLATE);
                                }
                                else
                                {
                                    if (!rowStyles.EndsWith(";"))
                                    {
                                        rowStyles += ";";
                                    }
                                    chunk.SetParamValue(HTML_PARAM_STYLE, rowStyles + TABLE_ROW_STYLE_TEMPLATE, (byte)'"');
                                }
                                chunk.GenerateHTML(sb);
                                appendHtml = false;
                                break;
                            case TAG_DIV:
                                // Remembers this div's markup, buffer position and source offset
                                // for the empty-div handling at </div>; the tag itself is still
                                // written now through appendHtml.
                                softBreak = 0;
                                div1hack = chunk.oHTML;
                                div1beforeaddsize = sb.Length;
                                div1chunkoffset = chunk.iChunkOffset;
                                break;
                        }

                        // A dropped, non-self-closing link inside the body is popped from the tag
                        // stacks right away, so it is never reopened after a split.
                        if (!parseOnly && !appendHtml && containsBody
                            && chunk.sTag.Equals(TAG_LINK))
                        {
                            if (chunk.sTag.Equals(TAG_LINK))
                            {
                                CloseLastTag(lastOpenedTags, openedTagNames);
                            }
                            else
                            {
                                lastOpenedTags.RemoveAt(lastOpenedTags.Count - 1);
                                lastOpenedTags.Add(chunk.GenerateHTML());
                            }
                        }
                        break;
                    case HTMLchunkType.CloseTag:
                        // Right after a split, close tags are dropped and skip all tracking until
                        // the next open tag reopens the saved nesting.
                        if (breakFragment)
                        {
                            appendHtml = false;
                            break;
                        }

                        string ctag = chunk.sTag;
                        switch (ctag)
                        {
                            case TAG_TITLE:
                                // A self-closing <title/> is written out as an explicit empty
                                // pair.
                                if (chunk.IsInstantCloseTag()) //<title/>
                                {
                                    sb.AppendFormat("<{0}></{0}>", TAG_TITLE);
                                    appendHtml = false;
                                }
                                break;
                            case TAG_SVG:
                                appendHtml = false;
                                break;
                            case TAG_HEAD:
                                // Head content ends here: the buffer, holding the head's markup
                                // with inlined CSS and scripts, becomes InlinedHeadContent and is
                                // then cleared. For a self-closing <head/>, the earlier markup
                                // becomes the html start and the tag itself becomes the head
                                // content.
                                appendHtml = false;
                                if (chunk.IsInstantCloseTag())
                                {
                                    // no head content, serving an empty head tag
                                    result.ChapterHtmlStart = sb.ToString();
                                    result.InlinedHeadContent = chunk.oHTML;
                                }
                                else
                                {
                                    result.InlinedHeadContent = sb.ToString();
                                }

                                sb.Remove(0, sb.Length);

                                // only parse head
                                continueProcessing = !stopAfterHead;
                                // Called once per parse, after every stylesheet has registered its
                                // class names through GetAllCssClassNames.
                                result.EnsureCssClassNameUniqueness();
                                startTag =
                                    "<" + (OptimizeMemory ? "w" : "span") +
                                    " class='" +
                                    result.UniqueCssClassName.Substring(1) +
                                    "' fp='";
                                break;
                            case TAG_BODY:
                                // A body without any word still gets one non-breaking-space
                                // element with an fp offset, so the chapter has a position to page
                                // to.
                                if (wordsCount == 0)
                                {
                                    string empty = OptimizeMemory
                                                       ? "w"
                                                       : "span";
                                    sb.AppendFormat("<p><{1} fp='{0}'>&nbsp;</{1}><p>",
                                                    chunk.iChunkOffset, empty);
                                    wordsCount++;
                                    chunkWordsCount++;
                                }
                                // Flushes the last chunk. chunkHeight becomes a number of pages,
                                // e.g. images of 400 and 600 px on an 800 px page give 1.25.
                                // WordCountOffset is the number of words in all earlier chunks.
                                if (chunkWordsCount > 0)
                                {
                                    chunkHeight /= cfg.PageHeight;
                                    var newChunk = new ProcessedChapterChunk(sb.ToString(), firstWordInChunkOffset,
                                                                             contentBytesInChunk, chunkHeight,
                                                                             chunkWordsCount);
                                    newChunk.WordCountOffset = wordsCount - chunkWordsCount;
                                    newChunk.TableCount = tablesCount;
                                    result.AddChunk(newChunk);
                                }

                                appendHtml = false;
                                continueCollectingTags = false;
                                break;
                            case TAG_DIV:
                                // Applies only when no tag or text appeared since the div opened.
                                // Everything written since then is cut, and the div is rewritten
                                // with an fp attribute unless CompressEmptyDivs is on and it
                                // repeats the last written div with nothing in between.
                                if (softBreak == 0 && div1hack != null)
                                {
                                    sb.Remove(div1beforeaddsize,
                                              sb.Length - div1beforeaddsize);
                                    bool empty1 = sb.Length ==
                                                  lastDivEndLength;
                                    if (!empty1)
                                    {
                                        // The div counts as empty if nothing was written since the
                                        // previous written div closed, or if at most 10 characters
                                        // were and all are whitespace. For example, a single
                                        // newline between two identical empty divs still lets the
                                        // second be dropped.
                                        var noContentCountThreshold = 10;
                                        if (sb.Length - lastDivEndLength <= noContentCountThreshold)
                                        {
                                            empty1 = true;
                                            for (int i = lastDivEndLength; i < sb.Length; i++)
                                            {
                                                if (!Char.IsWhiteSpace(sb[i]))
                                                {
                                                    empty1 = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (sb.Length == 0 || !empty1
                                        || !CompressEmptyDivs
                                        || divlast != div1hack)
                                    {
                                        wordsCount++;
                                        chunkWordsCount++;
                                        divlast = div1hack;
                                        // Replace adds the fp attribute before each '>', e.g. <div
                                        // class="sep"> at offset 900 becomes <div class="sep"
                                        // fp='900'>. The close tag then follows through
                                        // appendHtml, and lastDivEndLength points just past it.
                                        div1hack =
                                            div1hack.Replace(">", string.Format(" {0}='{1}'>",
                                                                                FP_ATR, div1chunkoffset));
                                        sb.Append(div1hack);
                                        lastDivEndLength =
                                            sb.Length + chunk.oHTML.Length;
                                    }
                                    else
                                    {
                                        // A duplicate empty div is dropped entirely: its open tag
                                        // was already cut, and its close tag is not copied.
                                        appendHtml = false;
                                    }
                                }
                                else
                                {
                                    // A div that had content ends the text run, so a trailing
                                    // soft-hyphenated word is replaced by its form without soft
                                    // hyphens.
                                    FixLastShyWord(sb, savedShyWord, savedShyWordOffset);
                                }
                                div1chunkoffset = div1beforeaddsize = 0;
                                div1hack = null;
                                break;
                            case "p":
                                FixLastShyWord(sb, savedShyWord, savedShyWordOffset);
                                break;
                        }

                        savedShyWord = null;
                        savedShyWordOffset = -1;

                        // start new chunk
                        if (continueCollectingTags)
                        {
                            // A chunk is cut at a </p> or </div> once more than
                            // MaxBytesInSingleChunk characters of body markup have arrived since
                            // the last cut (32768 by default). It is also cut at any close tag
                            // once the buffer exceeds MaxChunkSize (1048576 by default).
                            var splitChunk = (nextChunkContentByteCount > maxHtmlSizeInSingleChunk) &&
                                      (chunk.sTag == "p" || chunk.sTag == TAG_DIV)
                                      || sb.Length > maxTotalChunkLen;
                            if (splitChunk)
                            {
                                // Closes every still-open tag in reverse order so the chunk is
                                // well-formed; the matching opening markup is replayed at the next
                                // open tag. The close tag that triggered the cut is not copied.
                                // Per-chunk counters, including tablesCount, restart at zero,
                                // while wordsCount keeps running.
                                for (int i = openedTagNames.Count - 1; i >= 0; i--)
                                {
                                    sb.AppendFormat("</{0}>", openedTagNames[i]);
                                }
                                chunkHeight /= cfg.PageHeight;
                                var newChunk = new ProcessedChapterChunk(sb.ToString(), firstWordInChunkOffset,
                                                                         contentBytesInChunk, chunkHeight,
                                                                         chunkWordsCount);
                                newChunk.WordCountOffset = wordsCount - chunkWordsCount;
                                newChunk.TableCount = tablesCount;
                                result.AddChunk(newChunk);
                                appendHtml = false;
                                chunkWordsCount = tablesCount = 0;
                                chunkHeight = 0;
                                contentBytesInChunk = nextChunkContentByteCount = 0;
                                sb.Remove(0, sb.Length);
                                breakFragment = true;
                            }
                            // Pops the stacks for every real close tag inside the body, including
                            // the one that triggered a split.
                            if (chunk.sTag != TAG_SVG
                                && !chunk.IsInstantCloseTag())
                            {
                                CloseLastTag(lastOpenedTags, openedTagNames);
                            }
                        }
                        break;
                    case HTMLchunkType.Text:
                        webClock.Start();
                        try
                        {
                            // Text outside the body, such as head text, is copied raw when output
                            // is on. Empty or whitespace-only text inside the body is also copied
                            // raw rather than split.
                            if (!continueCollectingTags)
                            {
                                break;
                            }
                            if (string.IsNullOrEmpty(chunk.oHTML))
                            {
                                break;
                            }
                            if (chunk.oHTML.Trim().Length == 0)
                            {
                                break;// sometimes arrive in chucks - skip empty text content
                            }

                            // accumulate text len - after cleanup
                            softBreak += chunk.oHTML.Length;
                            // The splitter writes wrapped words into the buffer itself. It reports
                            // a word count, which is added to both the chapter and chunk totals,
                            // and, if any, the last word with soft hyphens and its buffer index.
                            wordSplitsResult =
                                data.SplitText(sb, chunk, p.oEnc, result);
                            wordsCount += wordSplitsResult.WordsCount;
                            chunkWordsCount += wordSplitsResult.WordsCount;

                            if (wordSplitsResult.LastShyWord != null)
                            {
                                savedShyWord = wordSplitsResult.LastShyWord;
                                savedShyWordOffset = wordSplitsResult.LastShyWordIndex;
                            }
                            appendHtml = false;
                        }
                        finally
                        {
                            webClock.Stop();
                        }
                        break;
                }
                if (appendHtml)
                {
                    sb.Append(chunk.oHTML);
                }

                // txt size accumulation
                if (continueCollectingTags)
                {
                    // Every chunk inside the body, whether copied or not, adds its raw markup
                    // length towards the next split.
                    nextChunkContentByteCount += chunk.oHTML.Length;
                }
            }

            // A head-only parse marks just the head as parsed; a full parse also marks the content
            // and calls CopyParseInfoToAnchorChildren.
            c.HeadIsParsed = true;

            // parse head only...
            if (!stopAfterHead)
            {
                c.ContentIsParsed = true;
                c.CopyParseInfoToAnchorChildren();
            }
            // Releases the parser's hold on this document before the caller releases the parser
            // lock.
            p.CleanUp();

            watch.Stop();

            //
            // SPECIAL CASE
            //

            if (result.ChunkCount == 0)
            {
                // If no chunk was produced, whatever is in the buffer becomes the single chunk;
                // this happens, for example, after a head-only parse or when the document has no
                // </body>. With no words at all, the provider's no-content text is first
                // word-split into a centred paragraph.
                if (wordsCount == 0)
                {
                    sb.Append("<p style='margin: 0; padding: 0; text-align: center;'>");
                    var customChunk = new HTMLchunk(false) { iChunkOffset = 0, oHTML = resProvider.GetNoChapterContentText() };
                    wordSplitsResult = data.SplitText(sb, customChunk, p.oEnc, result);
                    wordsCount += wordSplitsResult.WordsCount;
                    chunkWordsCount += wordSplitsResult.WordsCount;
                    sb.Append("</p>");
                }

                var lastChunk = new ProcessedChapterChunk(sb.ToString(), firstWordInChunkOffset,
                                                          contentBytesInChunk,
                                                          chunkHeight, chunkWordsCount);
                lastChunk.WordCountOffset = wordsCount - chunkWordsCount;
                result.AddChunk(lastChunk);
            }

            // Total words across all chunks, including list items, rows, divs and images counted
            // as words.
            result.WordCount = wordsCount;
            return result;
        }

        private void CloseLastTag(List<string> openedTags, List<string> openedTagNames)
        {
            // Pops the last entry from both stacks. Popping an empty stack is ignored when
            // IgnoredInvalidTagClosures is set and otherwise raises InvalidEpubException.
            if (openedTagNames.Count > 0 && openedTags.Count > 0)
            {
                openedTags.RemoveAt(openedTags.Count - 1);
                openedTagNames.RemoveAt(openedTagNames.Count - 1);
            }
            else if (IgnoredInvalidTagClosures == false)
            {
                throw new InvalidEpubException("invalid html markup - missing tag closure", new ArgumentOutOfRangeException());
            }
        }

        private void FixLastShyWord(StringBuilder sb, string lastShyWord, int lastShyWordIndex)
        {
            // Swaps the word at lastShyWordIndex for its form without soft hyphens. The index must
            // still point at that word in the buffer; WrapHtml calls this only at the close tag
            // that directly follows the text.
            if (string.IsNullOrEmpty(lastShyWord))
                return;

            sb.Remove(lastShyWordIndex, lastShyWord.Length);
            string dehyphened = lastShyWord.RemoveShy();
            sb.Insert(lastShyWordIndex, dehyphened);
        }

        /// <summary>
        /// Inserts base64 encoded img tag with scaled and optimized data to fit display resolution and
        /// to decrease the overall chunk data size. Also this method appends IMG tag parameter 'FP' =
        /// input position of the image in cosidering the original epub chapter. Also it fills the c.Images
        /// collection with found image data
        /// </summary>
        /// <returns>True if image was succesfully inlined, false otherwise</returns>
        private bool InlineImage(HTMLchunk chunk, StringBuilder sb, HtmlWrapperConfig config, Chapter c,
                                 bool canInline)
        {
            // Writes an <img> element in place of both <img> and svg <image> tags. It returns true
            // only after the whole element was written, and every exception is swallowed and
            // yields false.
            bool result = false;

            var watch = new Stopwatch();
            watch.Start();

            string src = null;
            // Plain images take their source from src; svg images use href and fall back to
            // xlink:href.
            if (chunk.sTag == TAG_IMG)
            {
                src = chunk.GetParamValue(HTML_PARAM_SRC);
            }
            else
            {
                // must be an svg image tag
                src = chunk.GetParamValue(HTML_PARAM_HREF);
                if (string.IsNullOrEmpty(src))
                {
                    src = chunk.GetParamValue(HTML_PARAM_XLINK_HREF);
                }
            }

            // Query and fragment are removed before lookup, e.g. 'img/a.png?v=2' resolves as
            // 'img/a.png'.
            src = RemoveQuery(src);
            var imageFPOffset = chunk.iChunkOffset;
            try
            {
                // A missing source or an unknown archive path throws here and ends in the catch
                // blocks, so the image is skipped.
                if (string.IsNullOrEmpty(src))
                {
                    throw new ArgumentException("image at position " + imageFPOffset + " has no source: " +
                                                chunk.oHTML
                        );
                }

                byte[] originalData = null;
                bool isInlined = false;
                string mediaType = null;
                // Data URIs are decoded from the text after the first comma. mediaType keeps
                // everything up to and including that comma, e.g. 'data:image/png;base64,', so it
                // can be written back unchanged.
                if (src.StartsWith("data:"))
                {
                    // this is already inlined image
                    int dataSeparatorPos = src.IndexOf(',');
                    mediaType = src.Substring(0, dataSeparatorPos + 1);
                    originalData = Convert.FromBase64String(src.Substring(dataSeparatorPos + 1));
                    isInlined = true;
                }

                ContentItem item = null;
                if (!isInlined)
                {
                    item = epub.GetItemByRelativePath(c, src);
                }
                if (item == null && !isInlined)
                {
                    throw new EntryNotFoundException(src);
                }

                // resize image (if we have it resized, the also got original size))
                T preDecoded = default(T);
                // Bounds come back fitted to the effective width and to the page height less both
                // top and bottom margins. preDecoded is filled only when the image had to be fully
                // decoded.
                var img = isInlined
                              ? DecodeInlinedImageBounds(config, originalData, out preDecoded)
                              : DecodeImageBounds(c, item, chunk.iChunkOffset, config, out preDecoded);

                // Only images that will be inlined are read through OptimizeImage; preDecoded lets
                // a subclass reuse an already decoded image.
                if (canInline && !isInlined)
                {
                    // only inline into the first chunk and only those not inlined yet
                    // optimize (format-wise) and convert to base64
                    originalData = OptimizeImage(item, img, preDecoded);
                }

                bool skipSizing = false;

                sb.Append("<img ");
                // include all original attrs
                if (!isInlined)
                {
                    // epub-src keeps the archive path, and lazy-image marks images whose data is
                    // not embedded.
                    chunk.AddParam("epub-src", item.ArchivePath);
                }
                if (!canInline && !isInlined)
                {
                    chunk.AddParam(LAZY_IMAGE_ATTR, "true");
                }
                // Original attributes are copied in single quotes, except src, xlink:href, width,
                // height and style, which are replaced by computed values; commas in alt become
                // spaces.
                for (int i = 0; i < chunk.iParams; i++)
                {
                    // exclude src param
                    if (chunk.sParams[i] == HTML_PARAM_SRC
                        || chunk.sParams[i] == HTML_PARAM_XLINK_HREF
                        || chunk.sParams[i] == HTML_PARAM_WIDTH
                        || chunk.sParams[i] == HTML_PARAM_HEIGHT)
                    {
                        continue;
                    }
                    if (chunk.sParams[i] == ATR_IMG_ALT)
                    {
                        //this may lead to broken paging - newlines are searched in uniscribe and break limits...
                        sb.AppendFormat("{0}='{1}' ", chunk.sParams[i], chunk.sValues[i].Replace(',', ' '));
                        continue;
                    }

                    if (chunk.sParams[i] == HTML_PARAM_STYLE)
                    {
                        // ignore it (we apply our own styles)
                        continue;
                    }
                    sb.AppendFormat("{0}='{1}' ",
                                    chunk.sParams[i],
                                    chunk.sValues[i]);
                }

                // inject width/height
                if (!skipSizing)
                {
                    // The fitted size is written as inline style, e.g. style='width:560px;
                    // height:420px'.
                    sb.AppendFormat("{2}='width:{0}px; height:{1}px' ",
                                    img.Width, img.Height, HTML_PARAM_STYLE);
                }

                // inject FP - input position
                sb.AppendFormat("{1}='{0}' ", imageFPOffset, FP_ATR);

                // inject base64 data
                if (canInline || isInlined)
                {
                    // Embedded data uses the item's media type, or for data URIs the original
                    // prefix; originalData is read from the archive if it was not loaded yet.
                    if (!isInlined)
                    {
                        sb.AppendFormat("src='data:{0};base64,", item.MediaType);
                    }
                    else
                    {
                        sb.AppendFormat("src='{0}", mediaType);
                    }
                    // temp hack
                    if (originalData == null)
                    {
                        originalData = epub.GetContent(item.ArchivePath);
                    }
                    sb.Append(System.Convert.ToBase64String(originalData));
                }
                else
                {
                    // Lazy images get the provider's default image as their src.
                    sb.AppendFormat("src='{0}'", resProvider.GetDefaultImageBase64());
                }
                sb.Append("' />");
                // Instance field shared with WrapHtml, which reads it right after a true return
                // and adds it to the chunk height.
                this.lastImageHeight = img.Height;
                result = true;
            }
            catch (EntryNotFoundException)
            {
            }
            catch (Exception)
            {
                // something went wrong , just skip this image...
            }

            watch.Stop();

            return result;
        }

        private ImageSize DecodeImageBounds(Chapter c, ContentItem imageItem, int inPos,
                                            HtmlWrapperConfig cfg, out T decoded)
        {
            ImageSize result = null;
            decoded = default(T);
            // After a full parse, the chapter's image list already holds original sizes. The first
            // entry with the same archive path is refitted to the current config without reading
            // the file.
            if (c.ContentIsParsed)
            {
                foreach (var id in c.Images)
                {
                    if (id.Image.ArchivePath == imageItem.ArchivePath)
                    {
                        result =
                            id.FitToScreen(GetEffectiveWidth(cfg),
                                           GetEffectiveHeight(cfg) -
                                           2 * cfg.TopBottomMargin);
                        break;
                    }
                }
            }
            if (result != null)
            {
                return result;
            }
            // Otherwise only the header is read for the dimensions; if that fails, the whole file
            // is decoded by the subclass decoder, which also returns the decoded image. Both paths
            // record a new ImageData in c.Images.
            using (Stream s = epub.GetContentStream(imageItem.ArchivePath))
            {
                result = DecodeOnlySize(s);
                if (result != null)
                {
                    // ok, we have size
                    // resize accordingly and update scale
                    // update scale factor is straightforward and false
                    // just compare old image width with new screen width
                    // all potential stripping will be performed within browser control
                    return ResizeToScreen(cfg, result, c, imageItem, inPos);
                }
            }
            result = new ImageSize();
            var data = GetContent(imageItem.ArchivePath);

            decoded = Decoder.DecodeImageAndBound(result, data);
            return ResizeToScreen(cfg, result, c, imageItem, inPos);
        }

        private ImageSize DecodeInlinedImageBounds(HtmlWrapperConfig cfg, byte[] data, out T decoded)
        {
            // Data URI images use the same two steps: header first, full decode only if the header
            // cannot be read. The result is fitted but, unlike archive images, not added to the
            // chapter's image list.
            decoded = default(T);
            ImageSize ret = null;
            try
            {
                int width, height;
                ImageHeader.GetDimensions(data, out width, out height);

                ret = new ImageSize();
                ret.Height = height;
                ret.Width = width;
            }
            catch
            {
            }
            if (ret == null)
            {
                ret = new ImageSize();
                decoded = Decoder.DecodeImageAndBound(ret, data);
            }
            return new ImageData()
            {
                OriginalWidth = ret.Width,
                OriginalHeight = ret.Height,
            }.FitToScreen(GetEffectiveWidth(cfg), GetEffectiveHeight(cfg) - 2 * cfg.TopBottomMargin);
        }

        /// <summary>
        /// Checks which defines should resize image to use
        /// </summary>
        private ImageSize ResizeToScreen(HtmlWrapperConfig cfg, ImageSize imgSize, Chapter c, ContentItem imageItem,
                                         int inputPos)
        {
            // Records the original size, item and source offset. It then fits the image to the
            // effective width and to PageHeight - 2 * TopBottomMargin, e.g. 800 - 2 * 30 = 740 px
            // of height.
            var id = new ImageData
            {
                OriginalWidth = imgSize.Width,
                OriginalHeight = imgSize.Height,
                Image = imageItem,
                InputPosition = inputPos,
            };

            c.Images.Add(id);

            // ok, write down size stuff  and resize image according to the screen resolution
            return id.FitToScreen(GetEffectiveWidth(cfg), GetEffectiveHeight(cfg) - 2 * cfg.TopBottomMargin);
        }

        private ImageSize DecodeOnlySize(Stream imageStream)
        {
            // Reads just the image header; any failure yields null, so the caller falls back to a
            // full decode. Disposing the reader also closes the stream.
            try
            {
                int width, height;
                using (var reader = new BinaryReader(imageStream))
                {
                    ImageHeader.GetDimensions(reader, out width, out height);
                }
                return
                    new ImageSize()
                    {
                        Width = width,
                        Height = height
                    };
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Potentially hack point - could be the wrong format (which has faster decoding time)
        /// </summary>
        public virtual byte[] OptimizeImage(ContentItem image, ImageSize size, T decoded)
        {
            // The base version returns the unmodified archive bytes; subclasses may re-encode them
            // using size and decoded.
            return epub.GetContent(image.ArchivePath);
        }

        private bool InlineJavascript(Chapter c, string src, StringBuilder sb)
        {
            // Returns false and writes nothing when the script cannot be found or read.
            try
            {
                var js = GetEpubTextResource(c, src);
                sb.Append("<script type='text/javascript'>");
                sb.Append(js);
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

        private bool InlineCss(Chapter c, string src, StringBuilder sb, ProcessedChapter result)
        {
            // Class names are collected from the original CSS before any background stripping. The
            // CSS is wrapped in a <style> element, and any failure returns false without output.
            try
            {
                string css = GetEpubTextResource(c, src);
                GetAllCssClassNames(css, result);
                sb.Append("<style type='text/css'>");
                if (this.CssOptions.ShouldParseCss())
                {
                    css = ParseCss(src, css);
                }
                sb.Append(css);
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

        private void GetAllCssClassNames(string css, ProcessedChapter result)
        {
            // Each match minus its leading dot is registered, e.g. '.note' adds 'note'.
            var matches = CssClassRegex.Matches(css);
            for (int i = 0; i < matches.Count; i++)
            {
                result.AddCssClassName(matches[i].Value.Substring(1));
            }
        }

        /// <summary>
        /// The parse CSS.
        /// </summary>
        /// <param name="src">
        /// The src.
        /// </param>
        /// <param name="original">
        /// The original.
        /// </param>
        /// <returns>
        /// </returns>
        protected virtual string ParseCss(string src, string original)
        {
            // Strips background declarations only when night mode, custom epub colours or
            // ForceRemoveBackgroundRules require it; the base version does not use src.
            if (this.CssOptions.ShouldRemoveBackgroundRules())
            {
                return backgroundRegex.Replace(original, string.Empty);
            }
            return original;
        }

        /// <summary>
        /// External callback - should only inline
        /// </summary>
        public void InlineHead(StringBuilder sb, string headContent)
        {
            // Called with head content produced by WrapHtml. The body rule's side margins are
            // forced to zero, and background rules are removed under the same condition as for
            // inlined CSS.
            headContent = ClearSideMargins(headContent);
            if (this.CssOptions.ShouldRemoveBackgroundRules())
            {
                headContent = backgroundRegex.Replace(headContent, string.Empty);
            }
            sb.Append(headContent);
        }

        private string ClearSideMargins(string original)
        {
            // Only head content containing a <style> element is touched. The first body rule's
            // margin-left and margin-right become zero, e.g. 'body{margin-left:2em;color:red}'
            // becomes 'body{margin-left : 0 !important;color:red}'. Every occurrence of that
            // rule's text is replaced.
            if (_headStyleRegEx.IsMatch(original))
            {
                var match = _bodyStyleRegex.Match(original);
                if (match.Success)
                {
                    string bodyStyle = match.Groups["body_content"].Value;
                    string withoutSideMargins = _bodyStyleSideMarginRegex
                        .Replace(bodyStyle, "margin-${side} : 0 !important");

                    return original.Replace(bodyStyle, withoutSideMargins);
                }
            }
            return original;
        }

        private string GetEpubTextResource(IChapter c, string src)
        {
            // Resources are decoded as UTF-8 whatever encoding they declare.
            var res = GetEpubData(c, src);
            return Encoding.UTF8.GetString(res, 0, res.Length);
        }

        private byte[] GetEpubData(IChapter c, string src)
        {
            // Paths are resolved relative to the chapter; an unknown path throws
            // EntryNotFoundException, which the inlining methods catch.
            var item = epub.GetItemByRelativePath(c, src);
            if (item == null)
            {
                throw new EntryNotFoundException(src);
            }

            return GetContent(item.ArchivePath);
        }

        /// <summary>
        /// Virtual so subclasses can change how archive entries are read; inlined CSS and scripts
        /// and fully decoded images go through it.
        /// </summary>
        protected virtual byte[] GetContent(string src)
        {
            return epub.GetContent(src);
        }

        /// <summary>
        /// Removes ?& and #& from the src link.
        /// </summary>
        /// <param name="src">The src link which should be cleaned.</param>
        /// <returns>Cleaned src.</returns>
        private string RemoveQuery(string src)
        {
            // Null or empty input is returned as given. Otherwise the query is cut first and then
            // the fragment, e.g. 'ch2.xhtml#sec1' becomes 'ch2.xhtml'.
            if (string.IsNullOrEmpty(src))
            {
                return src;
            }
            var ndx = src.IndexOf("?");
            if (ndx != -1)
            {
                src = src.Substring(0, ndx);
            }
            ndx = src.IndexOf("#");
            if (ndx != -1)
            {
                return src.Substring(0, ndx);
            }
            return src;
        }

        /// <summary>
        /// </summary>
        /// <param name="sb">
        /// The sb.
        /// </param>
        /// <param name="uniqueName">
        /// </param>
        public void InlinePaginationHeader(StringBuilder sb, string uniqueName)
        {
            // Uses the current config and the chapter's unique class name to build the head block.
            InlinePaginationStuff(sb, CurrentConfig, uniqueName);
        }

        /// <summary>
        /// </summary>
        /// <param name="sb">
        /// The sb.
        /// </param>
        /// <param name="config">
        /// The cfg.
        /// </param>
        /// <param name="cssUnique">
        /// The css.
        /// </param>
        private void InlinePaginationStuff(StringBuilder sb, HtmlWrapperConfig config, string cssUnique)
        {
            // Order within the head: meta tags, then the style block, then the scripts.
            AppendPaginationMeta(sb, config);
            AppendPaginationCss(sb, config, cssUnique);
            AppendPaginationScripts(sb, config);
        }

        private void AppendPaginationMeta(StringBuilder sb, HtmlWrapperConfig config)
        {
            // The viewport uses the full page size, not the effective size; MatchDeviceDpi adds
            // device-dpi targeting and fixes the scale at 1.
            if (!MatchDeviceDpi)
            {
                sb.AppendFormat("<meta id='viewport' name='viewport' content='width={0},height={1},user-scalable=no' />\r\n", config.PageWidth, config.PageHeight);
            }
            else
            {
                sb.AppendFormat("<meta id='viewport' name='viewport' content='width={0},height={1},user-scalable=no, target-densitydpi=device-dpi, initial-scale=1, maximum-scale=1' />\r\n", config.PageWidth, config.PageHeight);
            }

            sb.AppendLine("<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />");
        }

        private void AppendPaginationCss(StringBuilder sb, HtmlWrapperConfig config, string uniqueClassName)
        {

            // The text selector covers body and the main text elements under #content; the heading
            // variant adds h1 to h6, e.g. '#content h1'.
            var textSelector = string.Format("body, {0}, {0} p, {0} span, {0} a, {0} div, {0} li", CONTENT_SELECTOR);
            var hTextSelector = string.Format("{0}, {1} h1, {1} h2, {1} h3, {1} h4, {1} h5, {1} h6", textSelector, CONTENT_SELECTOR);
            sb.AppendLine("<style type='text/css'>");

            // Custom font declarations come first, so the later font-family rules can name them.
            customFonts.AddFontDeclarations(sb);

            sb.AppendLine(resProvider.GetPagingStyle(uniqueClassName));

            // add margins
            sb.AppendFormat("{0} {1} padding-top: {2}px; padding-bottom: {2}px {3}\r\n",
                            CONTENT_SELECTOR, "{", config.TopBottomMargin, "}");
            sb.AppendFormat("{0} {1} padding-right: {2}px; padding-left: {2}px {3}\r\n",
                            CONTENT_SELECTOR, "{", config.SideMargin, "}");
            // Page margins are expressed as padding of #content in the two rules above, so any
            // margin on #content itself is cancelled.
            sb.AppendFormat("{0} {{ margin: 0 !important }}", CONTENT_SELECTOR);

            var fontFamily = config.FontFace;

            // check if there is a custom font with the given name. if yes, we need to use its font-family value.
            var font = customFonts.GetFontByName(fontFamily);
            // A custom font registered under FontFace is replaced by its CSS family; otherwise
            // FontFace is written as given.
            if (font != null)
            {
                fontFamily = font.FontFamily;
            }

            // Font size in points applies to text elements but not to headings, while family and
            // weight apply to headings too.
            sb.AppendFormat("{0} {3} font-size: {1}pt;{4}\r\n",
                            textSelector, config.FontSize, fontFamily, "{", "}");
            sb.AppendFormat("{0} {3} font-family: {2} {4}\r\n",
                                hTextSelector, config.FontFace, fontFamily, "{", "}");
            sb.AppendFormat("{0} {3} font-weight: {1} {4}\r\n",
                            hTextSelector, config.FontBold ? "bold" : "normal", fontFamily, "{", "}");

            if (!string.IsNullOrEmpty(config.Align))
            {
                sb.AppendFormat("{0} {2} text-align: {1}; {3}\r\n", hTextSelector,
                                config.Align, "{", "}");
            }
            // A LineSpacing of -1.0 means unset. Other values are written with invariant culture,
            // e.g. 1.5 as '1.5' even where the decimal separator is a comma.
            if (config.LineSpacing != -1.0)
            {
                sb.AppendFormat("{0} {2} line-height: {1}; {3}\r\n", hTextSelector,
                                config.LineSpacing.ToString(CultureInfo.InvariantCulture), "{", "}");
            }
            // Colour rules are added for night mode or active custom epub colours, the same
            // condition that strips background rules from inlined CSS.
            if (config.NightMode || (this.epubColors != null && !this.epubColors.UseDefault))
            {
                AppendNightModeCss(sb, config, textSelector, hTextSelector, config.NightMode);
            }
            sb.AppendLine("</style>");
        }

        private void AppendNightModeCss(StringBuilder sb, HtmlWrapperConfig config,
                                        string textSelector, string hTextSelector, bool night)
        {
            // In night mode, text uses NightModeForeground on NightModeBackground; otherwise the
            // two are swapped. The same pair is applied to the divider element, and hr and li take
            // the text colour as background and border colour.
            sb.AppendFormat("{0} {3} color: {1}; background: {2} {4}\r\n",
                            hTextSelector,
                            night ? config.NightModeForeground : config.NightModeBackground,
                            night ? config.NightModeBackground : config.NightModeForeground, "{", "}");
            sb.AppendFormat("{0} {3} color: {1}; background: {2} {4}\r\n",
                            FIXER_SELECTOR,
                            night ? config.NightModeForeground : config.NightModeBackground,
                            night ? config.NightModeBackground : config.NightModeForeground, "{", "}");
            // fix for li and hr backgrounds
            sb.AppendFormat("hr, li {1} background-color: {0}; border-color:{0} {2}",
                            night
                                ? config.NightModeForeground
                                : config.NightModeBackground, "{", "}");
        }

        private void AppendPaginationScripts(StringBuilder sb, HtmlWrapperConfig config)
        {
            // Inlines jQuery and the paging script, then appends global variable assignments.
            sb.AppendLine("<script type='text/javascript'>");
            sb.AppendLine(resProvider.GetJQuery());
            sb.AppendLine(resProvider.GetPagingScript());
            if (UseCssFixedWorkaround)
            {
                sb.AppendLine("css_fixed_workaround=true;");
            }
            // Colour variables are written only when default colours are off.
            if (!config.UseDefaultColors)
            {
                sb.AppendLine("foreColor=\"" + config.NightModeBackground + "\";");
                sb.AppendLine("backColor=\"" + config.NightModeForeground + "\";");
                sb.AppendLine("hightlightColor=\"" + config.HighlightColor + "\";");
            }
            bool nightMode = config.NightMode || (epubColors != null && !epubColors.UseDefault);
            sb.AppendLine("startedInNightMode=" + nightMode.ToString().ToLower() + ";");
            // Values below 1 are raised to 1, e.g. 0 is written as maxLoadedImages=1;.
            int maxLoadedImages = Math.Max(1, MaxImagesLoadedInBrowser);
            sb.AppendLine("maxLoadedImages=" + maxLoadedImages + ";");
            sb.AppendLine("defaultImageSource=\"" + resProvider.GetDefaultImageBase64() + "\";");
            sb.AppendLine("loadingImageSource=\"" + resProvider.GetLoaderImageBase64() + "\";");

            sb.AppendLine("pointerStartImageSrc=\"" + resProvider.GetSelectionPointerStartBase64() + "\";");
            // When the provider reports identical selection pointers, the end pointer reuses the
            // start image instead of inlining a second copy.
            if (resProvider.HasSameSelectionPointers)
            {
                sb.AppendLine("pointerEndImageSrc = pointerStartImageSrc;");
            }
            else
            {
                sb.AppendLine("pointerEndImageSrc=\"" + resProvider.GetSelectionPointerEndBase64() + "\";");
            }

            // contentTagName is set to span to match the word wrapper WrapHtml uses when
            // OptimizeMemory is off.
            if (!OptimizeMemory)
            {
                sb.AppendLine("contentTagName = 'span';");
            }

            sb.AppendLine("</script>");
        }
        #endregion

        /// <summary>
        /// Detaches configuration listeners and disposes the chunk load queue
        /// </summary>
        public virtual void Dispose()
        {
            // Handlers are removed first so no events follow disposal. The load queue reference is
            // cleared after disposal, so a second Dispose call does not touch the queue again.
            OnConfigurationChanged = null;
            if (cacheLoadQueue != null)
            {
                cacheLoadQueue.Dispose();
            }
            cacheLoadQueue = null;
        }

        #region Nested type: CssParserOptions

        /// <summary>
        /// RemoveBackgroundRules is kept up to date by the processor from night mode and epub
        /// colours; ForceRemoveBackgroundRules lets a caller require stripping regardless.
        /// </summary>
        public class CssParserOptions
        {
            /// <summary>
            /// Gets or sets a value indicating whether force remove background rules.
            /// </summary>
            public bool ForceRemoveBackgroundRules { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether remove background rules.
            /// </summary>
            internal bool RemoveBackgroundRules { get; set; }

            /// <summary>
            /// The should parse CSS.
            /// </summary>
            /// <returns>
            /// The should parse CSS.
            /// </returns>
            internal bool ShouldParseCss()
            {
                // CSS is parsed only to remove background rules, so both checks share one
                // condition.
                return this.ShouldRemoveBackgroundRules();
            }
            /// <summary>
            /// The should remove background rules.
            /// </summary>
            /// <returns>
            /// The should remove background rules.
            /// </returns>
            internal bool ShouldRemoveBackgroundRules()
            {
                return this.ForceRemoveBackgroundRules || this.RemoveBackgroundRules;
            }
        }
        #endregion
    }
}
