/*
 * Opens an EPUB on a worker thread, builds and configures the chapter HTML processor, then passes
 * the table of contents, the first processed chapter and its HTML to the UI thread. The UI step
 * wires up search, the JavaScript callbacks, a two-minute load watchdog and the WebView. Chapter
 * navigation (next or previous chunk or file, links, anchors, reload) goes through
 * PrepareChapterLoad and LoadChapter, which queue LoadChapterBackgroundWorker. That worker's
 * result returns in LoadChapterEndUIUpdate, which either reloads the whole page or injects the
 * chunk through JavaScript. Failures from both workers are sent to HandlePaginationFailure, and
 * the _disposing flag is checked at each stage so that work stops once teardown starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AFollestad.MaterialDialogs;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Fonts;
using Ralmetra.Core.Epub.Reader.Search;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Fragments;
using Ralmetra.Model;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.WindowsPhone.Main.Epub;
using AndroidColor = Android.Graphics.Color;

namespace Ralmetra.Activities.WP7Epub
{
    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener, BookImageZoomFragment.IBookImageZoomFragmentListener
	{
        #region Private methods

        /// <summary>
        /// Thread-pool entry point for opening the book; the argument is an object array whose slot
        /// order (height, width, open position, controller, external flag, external path, wrapper,
        /// container, command parser) must match the caller. Null in the container or wrapper slot
        /// means this method creates one.
        /// </summary>
        private void LoadEpubBackgroundWorker(object o)
        {
            AddToActionsLog("LoadEpubBackgroundWorker() started");

            var array = (object[])o;
			var height = (int)array[0];
			var width = (int)array[1];
            var openPosition = (VersionInfo.EpubPosition)array[2];
            var controler = (EpubControler)array[3];
            var openExternal = (bool)array[4];
            var externalPath = (string)array[5];
            var wrapper = (IChapterHtmlWrapper)array[6];
            var passedEpub = (EpubContainer)array[7];
            var cmdParser = (AndroidBrowserCommandParser)array[8];

            AddToActionsLog($"WP7EpubReader.LoadEpubBackgroundWorker h={height} w={width} openPos=[{openPosition}] external={openExternal} " +
	                $"extPath={externalPath} disposing={_disposing}");

            // Checked again after each costly step, because the activity can be torn down while
            // this thread is still working.
            if (_disposing)
				return;

            EpubContainer epub = null;
            try
            {
                int bookFormatAnswer = -1;

				// A container that was passed in is used as is; otherwise an external file is
				// opened directly, or the library book is opened through the cached container.
				if (passedEpub == null)
				{
					if (openExternal)
					{
						epub = new EpubContainer(new SimpleReaderBook(externalPath));
					}
					else
					{
					    epub = new CachedEpubContainer(new ReaderBook(_openedEpub.VersionInfo), new AndroidHashCalculator());
					}
		            // A container created here is disposed when teardown began while it was being
		            // built, so no open book is left behind.
		            if (_disposing)
		            {
			            epub.Dispose();
			            return;
		            }
				}
				else
				{
					epub = passedEpub;
				}

				// With no wrapper supplied, a fresh AndroidChapterProcessor is built with reader
				// colors and flags, and the registered non-default fonts are added to it.
				if (wrapper == null)
	            {
		            IStaticResourcesProvider resourcesProvider = new AndroidStaticResourceProvider(bookFormatAnswer, ContentFontSizeScale);
		            IMD5HashCalculator hashCalculator = new AndroidHashCalculator();
		            IEpubColorConfig colorConfig = new EpubColorsSimple { UseDefault = false };

		            // The highlight uses a fixed color, copied channel by channel into the EPUB
		            // color type, as are the foreground and background below.
		            var highlightColor = AndroidColor.ParseColor("#5e9732");
		            colorConfig.HighlightColor = new EpubColor
		            {
			            Color = new Color { A = highlightColor.A, R = highlightColor.R, G = highlightColor.G, B = highlightColor.B }
		            };

		            // Text is white in night mode and black otherwise, and the background is
		            // transparent so the WebView's own background shows through.
		            var foregroundColor = Config.Instance.ViewerSettings.Mode == ViewerMode.Night ? AndroidColor.White : AndroidColor.Black;
		            var backgroundColor = AndroidColor.Transparent;
		            colorConfig.ForegroundColor = new EpubColor
		            {
			            Color = new Color { A = foregroundColor.A, R = foregroundColor.R, G = foregroundColor.G, B = foregroundColor.B }
		            };
		            colorConfig.BackgroundColor = new EpubColor
		            {
			            Color = new Color { A = backgroundColor.A, R = backgroundColor.R, G = backgroundColor.G, B = backgroundColor.B }
		            };

		            var processor = new AndroidChapterProcessor(epub, colorConfig, resourcesProvider, hashCalculator);
		            processor.UseFileCache = false;
		            processor.EncodeNonAscii = true;
		            processor.RemoveNewLines = true;
		            processor.UseCssFixedWorkaround = true;
		            processor.MatchDeviceDpi = true;
		            processor.DontOptimizePng = true;
		            processor.IgnoreBodyStyle = true;
		            processor.HackCoverFile = false;
		            processor.ReprocessOnChapterLoad = true;
		            processor.FontSizeScale = ContentFontSizeScale;
		            processor.CssOptions.ForceRemoveBackgroundRules = true;

		            wrapper = processor;
		            SetupEpubFonts(wrapper);

					if (_disposing)
		            {
			            ((IDisposable)wrapper).Dispose();
			            return;
		            }
	            }

                // The page size is pushed into the wrapper before any chapter is processed,
                // because chunking into pages depends on it.
                var wrapperConfig = wrapper.CreateDefaultConfig();
                wrapperConfig.PageHeight = height;
                wrapperConfig.PageWidth = width;
                wrapper.Configure(wrapperConfig);
                var toc = epub.GetToc();

                // Resumes at the stored spine index when a position was saved; otherwise it starts
                // at the first table-of-contents entry, which assumes the TOC is not empty.
                var firstChapter = openPosition != null ? epub.GetChapterForSpineIdx((int)openPosition.chapterIndex) : toc[0];

                // A missing controller or a failed load ends the method silently, which also skips
                // the bookmark preparation after the try block.
                if (controler == null || !controler.LoadEpub(epub, _openedEpub.VersionInfo, wrapper))
                    return;
                UpdateWebViewNightMode(Config.Instance.ViewerSettings.Mode == ViewerMode.Night, false);
                
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                TimeMeasureHelper.PrepareStats();
                sw.Stop();
                Log.Warning(this, $"preparing time stats took {sw.ElapsedMilliseconds}ms");
                
                // The stored character position is given to Process so it can prepare the right
                // chunk, and MoveToPosition below then places the chapter exactly on it.
                var currentChapter = wrapper.Process(firstChapter, openPosition?.position ?? 0);

                if (_disposing)
                    return;

                if (openPosition != null)
                    currentChapter.MoveToPosition(openPosition.position);

                var currentHtml = currentChapter.GetCurrentChunkHtml();
                _bookmarkManager = new BookmarkManager(_openedEpub.VersionInfo);
                // Bookmarks load on a separate task so the UI update is not held up;
                // PrepareBookmarkManager waits on that task after the try block.
                _bookmarkManagerLoadTask = Task.Factory.StartNew(_bookmarkManager.LoadItems);

                // Slot order toc, chapter, container, HTML is what LoadEpubEndUIUpdate expects.
                var uiArgs = new object[] { toc, currentChapter, epub, currentHtml };
                RunOnUiThread(() => LoadEpubEndUIUpdate(uiArgs));
            }
            catch (ObjectDisposedException e)
            {
                // A disposed object here means teardown won the race, so it is only logged and no
                // error is shown.
                LogEpubEvent($"disposed error: {e}");
            }
            catch (ArgumentOutOfRangeException oor)
            {
                LogEpubEvent($"out of range error: {oor}");
                // An out-of-range error raised inside the HTML parser's tag scan is wrapped as
                // InvalidEpubException, so the user sees the invalid-book message instead of the
                // generic pagination one.
                if (oor.StackTrace.Contains("HTMLparser.GetNextTag"))
                {
                    RunOnUiThread(() => HandlePaginationFailure(new InvalidEpubException(oor)));
                }
                else
                {
                    RunOnUiThread(() => HandlePaginationFailure(oor));
                }
            }
            catch (InvalidEpubException iee)
            {
                LogEpubEvent($"invalid epub error: {iee}");
                RunOnUiThread(() => HandlePaginationFailure(iee));
            }
            catch (System.Exception e)
            {
                LogEpubEvent($"general error: {e}");
                RunOnUiThread(() => HandlePaginationFailure(e));
            }

            // Still reached after a caught exception, so bookmarks are prepared whenever the load
            // task was started before the failure.
            if (_bookmarkManagerLoadTask != null)
            {
                PrepareBookmarkManager(_bookmarkManagerLoadTask);
            }

            AddToActionsLog("LoadEpubBackgroundWorker() finished");
        }

        private string GetFontPath(bool isCustom, string filePath)
        {
            if(string.IsNullOrEmpty(filePath))
                return null;

            return (isCustom ? "file://" : BASE_URL) + filePath;
        }

        /// <summary>
        /// Registers every non-default font in Font.All with the wrapper, together with its
        /// optional bold, italic and bold-italic files; default fonts are skipped.
        /// </summary>
        private void SetupEpubFonts(IChapterHtmlWrapper wrapper)
        {
	        foreach(Font font in Font.All)
	        {
		        if(!font.IsDefault)
		        {
			        string fontPath = GetFontPath(font.IsCustom, font.File);
			        ExtFileCustomFont customFont = new ExtFileCustomFont(font.Name, font.FontFamily, fontPath)
			        {
				        BoldPath = GetFontPath(font.IsCustom, font.BoldPath),
				        ItalicPath = GetFontPath(font.IsCustom, font.ItalicPath),
				        BoldItalicPath = GetFontPath(font.IsCustom, font.BoldItalicPath)
			        };
			        wrapper.AddCustomFont(customFont);
		        }
	        }
        }

        /// <summary>
        /// Runs on the UI thread after LoadEpubBackgroundWorker succeeds; it stores the loaded book
        /// in the activity fields, connects search, statistics, configuration events and JavaScript
        /// callbacks, and loads the first chunk into the WebView.
        /// </summary>
        public void LoadEpubEndUIUpdate(object o)
        {
            if (_disposing)
                return;

			if (_openedEpub != null)
			{
				RalmetraApplication.GASendEvent("Book", "BookOpen", _openedEpub.DocumentName);
			}

			_storedState = null;

            try
            {
                var array = (object[])o;
				_toc = (Chapter[])array[0];
				_currentChapter = (ProcessedChapter)array[1];

                // A pending chapter-load argument, if any, is taken as the starting page in the
                // chapter, so that argument must be an int when it is set.
                if (_onChapterLoadedArg != null)
                {
                    _currPageInChapter = (int)_onChapterLoadedArg;
                }

				_epub = (EpubContainer)array[2];

				// The text finder is created once and reused; its handlers are removed before
				// being added so that running this method again does not subscribe them twice.
				if (_searchState.TextFinder == null)
				{
					_searchState.TextFinder = new EpubTextFinder(_epub);
				}
				_searchState.TextFinder.OnSearchHit -= TextFinder_OnSearchHit;
				_searchState.TextFinder.OnSearchEnd -= TextFinder_OnSearchEnd;
				_searchState.TextFinder.OnSearchHit += TextFinder_OnSearchHit;
				_searchState.TextFinder.OnSearchEnd += TextFinder_OnSearchEnd;

                InitializeSearch();

                // The processor's page size is synced to the current browser size, which can
                // differ from the size the worker was started with.
                _controler.HtmlProcessor.UpdateScreenSize(_browserWidth, _browserHeight);

				if (_openedEpub != null)
				{
					// Reading-time measurement is created and started only once per opened
					// document, even if this method runs again.
					if (_timeStats == null)
					{
						_timeStats = new TimeMeasureHelper(_openedEpub.VersionInfo);
					}
                    if (!_timeStats.IsStarted)
                    {
                        _timeStats.StartMeasuringTime();
                    }
				}

                _controler.HtmlProcessor.OnConfigurationChanged += HtmlProcessor_OnConfigurationChanged;

                SetupJsCallbacks();

                // One-shot watchdog: it fires once after 120000 ms (two minutes) and never
                // repeats; LoadTimerElapsed reports a render timeout unless the viewer has
                // finished initializing by then.
                _loadTimer = new Timer(LoadTimerElapsed, null, 120000, Timeout.Infinite);
                RunOnUiThread(() =>
                    {
                        // The page is loaded with the local command server's address as its base
                        // URL, so relative resource and font requests resolve against that server.
                        Webview.LoadDataWithBaseURL(GetBaseUrl(), (string)array[3], "text/html", "utf-8", null);
                        Webview.ResumeTimers();
                    });

                FullRefresh(false);
            }
            catch (System.Exception e)
            {
                LogEpubEvent($"display error: {e}");
                HandlePaginationFailure(e);
            }
            finally
            {
                // In finally, so threads waiting on the load event are released and the document
                // id is returned to the caller even when displaying failed.
                _epubLoadedEvent.Set();
                if (_openedEpub != null)
                {
                    var intent = new Intent();
                    intent.PutExtra("open_doc_id", _openedEpub.Id);
                    _epubId = _openedEpub.Id;
                    SetResult(Result.Ok, intent);
                }
            }
        }

		/// <summary>
		/// Called when the finder finishes a search; it marks the collected matches as complete.
		/// </summary>
		private void TextFinder_OnSearchEnd(bool obj)
		{
			_searchState.SearchReady = true;
		}

		/// <summary>
		/// Each hit is appended to the match list, and the search is flagged as not ready until the
		/// end event arrives.
		/// </summary>
		private void TextFinder_OnSearchHit(FoundMatch match)
		{
			_searchState.SearchReady = false;
			_searchState.SearchMatches.Add(match);
		}

	    /// <summary>
	    /// Runs on a timer thread, so the check and the error are moved to the UI thread; nothing
	    /// happens when the activity is closing or the viewer already initialized.
	    /// </summary>
	    private void LoadTimerElapsed(object o)
		{
			RunOnUiThread(() =>
			              	{
			              		if (_disposing)
			              			return;
			              		if (_viewerInitialized)
			              			return;

			              		_loadTimer.Dispose();
			              		_loadTimer = null;
			              		LogEpubEvent("load timer elapsed, book was not opened");
			              		HandlePaginationFailure(new RenderTimeoutException());
			              	}
				);
		}

        /// <summary>
        /// ConfigChageType is a flag set: a page-size bit invalidates content that depends on
        /// rotation. Page counts are reset for every change except one that is exactly font scale,
        /// font family, or both together; for example, PageSize|FontScale still resets them.
        /// </summary>
        private void HtmlProcessor_OnConfigurationChanged(ConfigChangedEventArgs args)
		{
			if ((args.Type & ConfigChageType.PageSize) != 0)
			{
				InvalidateChapters();
			}
			if (args.Type != ConfigChageType.FontScale
				&& args.Type != ConfigChageType.FontFamily
				&& args.Type != (ConfigChageType.FontFamily | ConfigChageType.FontScale))
			{
				if (_currentChapter != null)
					_currentChapter.ResetPageCount();
				if (_previousChapter != null)
					_previousChapter.ResetPageCount();
			}
		}

        /// <summary>
        /// Only chapters marked as needing processing on rotation drop their content. reloadHtml is
        /// set in every case, so the next chapter display reloads the full page.
        /// </summary>
        private void InvalidateChapters()
        {
	        if (_currentChapter != null && _currentChapter.OriginalChapter.NeedsProcessingOnRotate)
                _currentChapter.InvalidateContent();
            if (_previousChapter != null && _previousChapter.OriginalChapter.NeedsProcessingOnRotate)
                _previousChapter.InvalidateContent();
            reloadHtml = true;
        }

        /// <summary>
        /// Picks a localized message from the exception type and shows it with the exception after
        /// hiding progress. A script error includes its line number, an invalid book whose inner
        /// cause is a missing file or directory gets the missing-folder message, and a render
        /// timeout gets the not-responding message.
        /// </summary>
        private void HandlePaginationFailure(object o)
        {
            if(_disposing)
                return;

            // Sets the app's AskForRateShown setting to true when the application context is the
            // Ralmetra application.
            var legiApp = ApplicationContext as RalmetraApplication;
            if (legiApp != null)
            {
                legiApp.Settings.AskForRateShown = true;
            }
            
            var exception = (System.Exception)o;
            string message;
            if (exception is ScriptExecutionException)
            {
                message = string.Format(StringResources.err_pagination_script, ((ScriptExecutionException)exception).Line);
            }
            else if (exception is InvalidEpubException)
            {
                if (exception.InnerException != null)
                {
                    if ((exception.InnerException is DirectoryNotFoundException || exception.InnerException is FileNotFoundException))
                    {
                        message = StringResources.err_epub_dir_missing;
                    }
                    else
                    {
                        message = StringResources.err_invalid_epub;
                    }
                }
				else
				{
                    message = StringResources.err_invalid_epub;
				}
            }
            else if (exception is RenderTimeoutException)
            {
                message = StringResources.RenderingEngineNotResponding;
            }
            else
            {
                message = StringResources.err_pagination;
            }

            HideProgress(null);
            ShowError(message, exception);
        }

        /// <summary>
        /// Moves forward inside the current chapter when another chunk exists; otherwise it loads
        /// the next file chapter. At the last chapter it clears the loading flags and may offer the
        /// rating dialog.
        /// </summary>
        private void LoadNextChapter(object o)
        {
            Log.Verbose(this, "Load next chapter");
            if (_currentChapter.HasNextChunk)
            {
                _currentChapter.MoveToNextChunk();
                LoadChapterChunk(null, null);
            }
            else
            {
                if (_currentChapter.OriginalChapter.IsLast)
                {
					_loadingChapter = _ignoreBackStack = false;
                    if (_openedEpub != null && _openedEpub.CanUserRatingDialogBeShown && !DialogService.IsDialogShown)
                    {
                        ShowUserRatingDialog();
                    }
                    return;
                }
                
                Chapter next = _currentChapter.OriginalChapter.GetNextFileChapter();

                // No next file chapter means there is nowhere to go, so the request is dropped
                // without clearing the loading flags.
                if (next == null)
                    return;

                LoadChapter(next, null, null);
            }
        }

		/// <summary>
		/// Shared first step of every chapter or chunk display: it marks a load as in progress,
		/// stores the callback and argument to run once the chapter is shown, saves the back-stack
		/// position, resets the page within the chunk and shows progress.
		/// </summary>
		private void PrepareChapterLoad(Action<object> onChapterLoaded, object arg)
        {
            _chapterLoadInProgress = true;
			_runOnChapterLoaded = onChapterLoaded;
            _onChapterLoadedArg = arg;
            StoreBackStackPosition();
            _currPageInChunk = 0;
            ShowOpenProgress(LoadingText, true);
        }

        /// <summary>
        /// Displays a chunk of the already processed current chapter without a background pass; the
        /// chunk must already be selected on _currentChapter.
        /// </summary>
        private void LoadChapterChunk(Action<object> onChapterLoaded, object loadArg)
        {
            PrepareChapterLoad(onChapterLoaded, loadArg);
            RunOnUiThread(() => ShowCurrentChapterChunk(1));
        }

        private void ShowCurrentChapterChunk(object o)
        {
            JsSetSoftHyphenationHint(_currentChapter.UsesSoftHyphenation);
            JsShowChapter(_currentChapter.CurrentChunk.Html, _currentChapter.OriginalChapter.BodyStyle, _currentChapter.OriginalChapter.BodyClass);
        }

        /// <summary>
        /// Skipped while a load is running so reloads do not overlap. The current position serves
        /// both as the load position and as the argument of JsGoToPosition after display.
        /// </summary>
        private void ReloadCurrentChapter()
        {
            if (_chapterLoadInProgress)
            {
                return;
            }
            var pos = (int)_currPositionInChapter;
            LoadChapter(_currentChapter.OriginalChapter, JsGoToPosition, pos, pos);
        }

        /// <summary>
        /// loadPosition uses sentinels read by LoadChapterBackgroundWorker: -1 starts at 0, -2
        /// resolves the anchor after processing, and -3 jumps to the chapter end. Any other value
        /// is a character position.
        /// </summary>
        private void LoadChapter(Chapter newChapter, Action<object> onChapterLoaded, object loadArg, int loadPosition = -1, string anchor = null)
        {
            // Compared by reference, so reloading the same Chapter object reuses the processed
            // chapter and skips the processing pass.
            bool chapterChanged = !ReferenceEquals(newChapter, _currentChapter.OriginalChapter);
            bool getFullHtml = false;

            PrepareChapterLoad(onChapterLoaded, loadArg);

            var wrapper = _controler.HtmlProcessor;

            // Slot order must match the reads in LoadChapterBackgroundWorker; the current chapter
            // is captured now because the field can change before the worker runs.
            object[] args = { chapterChanged, getFullHtml, wrapper, loadPosition, newChapter, anchor, _currentChapter };
            ThreadPool.QueueUserWorkItem(LoadChapterBackgroundWorker, args);
        }

        /// <summary>
        /// Processes the target chapter when it changed, moves to the requested position,
        /// reprocesses invalidated content, and sends the chunk HTML back to the UI thread.
        /// </summary>
        private void LoadChapterBackgroundWorker(object o)
        {
            var array = (object[])o;
            var chapterChanged = (bool)array[0];
            bool getFullHtml = (bool)array[1];
            var wrapper = (IChapterHtmlWrapper)array[2];
            var loadPosition = (int)array[3];
            var newChapter = (Chapter)array[4];
            var anchor = (string)array[5];
            var currentChapter = (ProcessedChapter)array[6];

            Log.Verbose(this, $"LoadChapterBackgroundWorker chapterChanged={chapterChanged} getFullHtml={getFullHtml} loadPosition={loadPosition} anchor={anchor}");
            
            try
            {
                var chapter = currentChapter;
                if (chapterChanged)
                {
                    chapter = wrapper.Process(newChapter);
                }
                if (loadPosition != -1)
                {
                    // Example: a link to "ch3.xhtml#note" into an unparsed chapter arrives as -2,
                    // and the anchor's position can only be looked up now that Process has parsed
                    // the content.
                    if (loadPosition == -2 && anchor != null)
                    {
                        loadPosition = chapter.OriginalChapter.GetAnchorPosition(anchor);
                    } 
                    if (loadPosition == -3)
                    {
                        loadPosition = (int)chapter.OriginalChapter.Size;
                    }
                    Log.Verbose(this, $"LoadChapterBackgroundWorker new loadPosition={loadPosition}");
                    chapter.MoveToPosition(loadPosition);
                }
                else
                {
                    chapter.MoveToPosition(0);
                }
                // Content invalidated by rotation is rebuilt here, after positioning, so the chunk
                // chosen below matches the new page size.
                if (chapter.IsInvalidated)
                {
                    chapter.Reprocess();
                }

                if (!getFullHtml)
                {
                    // When the old and new chapters are not compatible, the whole page HTML is
                    // produced and the WebView is reloaded; otherwise only the chunk body is
                    // injected through JavaScript.
                    getFullHtml = !currentChapter.OriginalChapter.IsCompatibleWith(newChapter);
                }
                string html = getFullHtml ? chapter.GetCurrentChunkHtml() : chapter.CurrentChunk.Html;

                var uiArgs = new object[] { chapter, html, getFullHtml };
                RunOnUiThread(() => LoadChapterEndUIUpdate(uiArgs));
                // Queued after the display update, so the table-of-contents state changes only
                // once the chapter result is posted.
                RunOnUiThread(() => MarkChapterAsReadInTocs(newChapter));
            }
            catch (ObjectDisposedException)
            {
                // Teardown happened during processing, so the worker stops without reporting
                // anything.
                return;
            }
            catch (ArgumentOutOfRangeException oor)
            {
                LogEpubEvent($"out of range error while displaying chapter: {oor}");
                // Same mapping as on initial load: parser tag-scan range errors count as an
                // invalid book.
                if (oor.StackTrace.Contains("HTMLparser.GetNextTag"))
                {
                    RunOnUiThread(() => HandlePaginationFailure(new InvalidEpubException(oor)));
                }
                else
                {
                    RunOnUiThread(() => HandlePaginationFailure(oor));
                }
            }
            catch (System.Exception e)
            {
                LogEpubEvent($"failed to display chapter: {e}");
				RunOnUiThread(() => HandlePaginationFailure(e));
			}
        }

        /// <summary>
        /// Marks as read only the TOC entries whose title, zip path and anchor equal the new
        /// chapter, and whose NCX id also matches when both sides have one. All other entries are
        /// set to unread, so only the current chapter stays marked. Failures are reported and never
        /// thrown.
        /// </summary>
        private void MarkChapterAsReadInTocs(Chapter newChapter)
        {
            try
            {
                foreach (var chapter in _toc)
                {
                    chapter.IsRead = chapter.Title == newChapter.Title && chapter.ZipPath == newChapter.ZipPath
                                     && chapter.Anchor == newChapter.Anchor;
                    if (chapter.NcxItem != null && newChapter.NcxItem != null)
                    {
                        chapter.IsRead = chapter.IsRead && chapter.NcxItem.Id == newChapter.NcxItem.Id;
                    }
                }
            }
            catch(System.Exception e)
            {
                BlackBox.TrySendReport(e, "Cannot mark chapter as read " + newChapter.Title);
            }
        }

        private string GetBaseUrl()
        {
            // The local command server's address; when no parser exists the port written is 0.
            return $"http://{Host}:{(_commandParser != null ? _commandParser.ServerPort : 0)}";
        }

        /// <summary>
        /// Applies the worker's result on the UI thread: the current chapter becomes the previous
        /// one, then the page is either fully reloaded or the chunk is injected through JavaScript.
        /// </summary>
        private void LoadChapterEndUIUpdate(object o)
        {
            if (_disposing)
                return;

            var array = (object[])o;
            var newChapter = (ProcessedChapter)array[0];
            var html = (string)array[1];
            var reload = (bool)array[2];

            _previousChapter = _currentChapter;
            _currentChapter = newChapter;

            if (reload)
            {
                RunOnUiThread(() =>
                    {
                        Webview.LoadDataWithBaseURL(GetBaseUrl(), html, "text/html", "utf-8", null);
                        Webview.ResumeTimers();
                        // Cleared only after a full reload, since that reload already applied
                        // whatever invalidation set the flag.
                        reloadHtml = false;
                    });
            }
            else
            {
                JsSetSoftHyphenationHint(_currentChapter.UsesSoftHyphenation);
                JsShowChapter(html, _currentChapter.OriginalChapter.BodyStyle, _currentChapter.OriginalChapter.BodyClass);
            }
        }

        /// <summary>
        /// Mirror of LoadNextChapter: it steps back a chunk or to the previous file chapter and
        /// then jumps to its end through JsGoToChapterEnd. Loading with -3 starts the new chapter
        /// at its last position, so the chunk holding the end is the one displayed.
        /// </summary>
        private void LoadPreviousChapter(object o)
        {
            if (_currentChapter.HasPreviousChunk)
            {
                _currentChapter.MoveToPreviousChunk();
                LoadChapterChunk(JsGoToChapterEnd, null);
            }
            else if (_currentChapter.OriginalChapter.IsFirst)
            {
				_loadingChapter = _ignoreBackStack = false;
            }
            else
            {
                LoadChapter(_currentChapter.OriginalChapter.GetPrevFileChapter(), JsGoToChapterEnd, null, -3);
            }
        }

        /// <summary>
        /// Returns true for links the reader must not follow inside the book: empty links, anything
        /// containing '@' (such as mail addresses), and web links, which are handed to an external
        /// viewer when one exists. Returns false for in-book links.
        /// </summary>
        private bool IgnoreLink(string href)
        {
            if (string.IsNullOrEmpty(href))
                return true;

            if (href.Contains('@'))
                return true;

            if (href.StartsWith("http://") || href.StartsWith("https://") || href.StartsWith("www"))
            {
                try
                {
                    Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(href));
                    // Starting the activity only when some app can handle the intent avoids an
                    // exception when no browser is installed.
                    if (intent.ResolveActivity(PackageManager) != null)
                    {
                        StartActivity(intent);
                    }
                }
                catch (System.Exception e)
                {
                    LogEpubEvent($"failed to open external url {href}: {e}");
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows an in-book link. It splits off the fragment, handles same-chapter anchors
        /// without reloading when possible, and otherwise resolves the path relative to the current
        /// chapter and loads that chapter.
        /// </summary>
        private void GoToLink(object o)
        {
            if (_disposing)
                return;

            var href = (string)o;
            string anchor = null;
            Log.Verbose(this, "GotoLink href=" + href);

            var idx = href.IndexOf('#');
            if (idx != -1)
            {
                // Example: "ch2.xhtml#sec3" becomes href "ch2.xhtml" and anchor "sec3"; "#sec3"
                // gives an empty href and idx 0, which means an anchor in the current chapter.
                anchor = href.Substring(idx + 1, href.Length - idx - 1);
                href = href.Substring(0, idx);
                Log.Verbose(this, "GotoLink new href=" + href);
                if (idx == 0)
                {
                    if (GoToAnchorInSameChunk(anchor))
                    {
                        return;
                    }

                    // The anchor is in another chunk of the same chapter, so the chapter is
                    // reloaded at the anchor's position and JsGoToAnchor scrolls to it afterwards.
                    var anchorPos = _currentChapter.OriginalChapter.GetAnchorPosition(anchor);
                    LoadChapter(_currentChapter.OriginalChapter, JsGoToAnchor, anchor, anchorPos, anchor);
                    return;
                }
            }
            var next = _epub.GetChapterByRelativePath(_currentChapter.OriginalChapter, href);
            if (next == null)
            {
                LogEpubEvent($"failed to get chapter for url={href}");
                return;
            }
            // The link points back into the current chapter, so the script only scrolls to the
            // anchor or to the chapter start, and nothing is reloaded.
            if (next.Equals(_currentChapter.OriginalChapter))
            {
                if (!string.IsNullOrEmpty(anchor))
                {
                    JsGoToAnchor(anchor);
                }
                else
                {
                    JsGoToPosition(0);
                }
                return;
            }

            int loadPosition = -1;
            var act = GetAfterChapterLoadAction(next, anchor, out loadPosition);

            LoadChapter(next, act, anchor, loadPosition, anchor);
        }

        /// <summary>
        /// Returns true and scrolls through JavaScript when the anchor lies in the chunk already
        /// shown; chunks are compared by reference. An empty anchor counts as position 0.
        /// </summary>
        private bool GoToAnchorInSameChunk(string anchor)
        {
            Log.Verbose(this, "GotoAnchorInSameChunk anchor=" + anchor);
            
            var anchorPos = 0;
            if (!string.IsNullOrEmpty(anchor))
            {
                anchorPos = _currentChapter.OriginalChapter.GetAnchorPosition(anchor);
                Log.Verbose(this, $"GotoAnchorInSameChunk new anchorPos={anchorPos}");
            }

            if (ReferenceEquals(_currentChapter.CurrentChunk, _currentChapter.GetChunkForPosition(anchorPos)))
            {
                RunOnUiThread(() => JsGoToAnchor(anchor));
                return true;
            }
            return false;
        }

        /// <summary>
        /// For a link with an anchor it gives JsGoToAnchor as the after-load action and the
        /// anchor's position, or -2 when the target is not parsed yet so the worker resolves it
        /// after processing. Without an anchor it gives -1 and no action.
        /// </summary>
        private Action<object> GetAfterChapterLoadAction(Chapter next, string anchor, out int loadPosition)
        {
            Action<object> act = null;
            loadPosition = -1;

            if (!string.IsNullOrEmpty(anchor))
            {
                if (!next.ContentIsParsed)
                {
                    loadPosition = -2;
                }
                else
                {
                    loadPosition = next.GetAnchorPosition(anchor);
                }
                act = JsGoToAnchor;
            }
            return act;
        }

		/// <summary>
		/// Subscribes every command-parser event once per activity; the flag stops a repeated
		/// LoadEpubEndUIUpdate from adding each handler twice.
		/// </summary>
		private void SetupJsCallbacks()
		{
			if (_cmdParserJsCallbacksInitialized)
			{
				return;
			}
			_cmdParserJsCallbacksInitialized = true;

            _commandParser.OnChapterInitialized += CommandParser_OnChapterInitialized;
            _commandParser.OnFontFamilySet += CommandParser_OnFontFamilySet;
            _commandParser.OnFontSizeSet += CommandParser_OnFontSizeSet;
            _commandParser.OnHtmlReady += CommandParser_OnHtmlReady;
            _commandParser.OnNextChapterRequested += CommandParser_OnNextChapterRequested;
            _commandParser.OnNightModeChanged += CommandParser_OnNightModeChanged;
            _commandParser.OnPageChanged += CommandParser_OnPageChanged;
            _commandParser.OnPrevChapterRequested += CommandParser_OnPrevChapterRequested;
            _commandParser.OnRepositionFixer += CommandParser_OnRepositionFixer;
            _commandParser.OnScriptError += CommandParser_OnScriptError;
            _commandParser.OnScriptWarning += CommandParser_OnScriptWarning;
            _commandParser.OnSettingsSet += CommandParser_OnSettingsSet;
            _commandParser.OnLinkClicked += CommandParser_OnLinkClicked;
            _commandParser.OnImageDoubleClicked += CommandParser_OnImageDoubleClicked;
            _commandParser.OnCommandReceived += CommandParser_OnCommandReceived;
            _commandParser.OnImageLoadRequested += CommandParser_OnImageLoadRequested;
            _commandParser.OnSelectionStarted += CommandParser_OnSelectionStarted;
            _commandParser.OnSelectionChanged += CommandParser_OnSelectionChanged;
            _commandParser.OnTextSelected += CommandParser_OnTextSelected;
            _commandParser.OnHighlightedCount += CommandParser_OnHighlightedCount;
            _commandParser.OnVisibleRange += CommandParser_OnVisibleRange;
            _commandParser.OnExecuteError += CommandParser_OnExecuteError;
            _commandParser.OnExecuteSuccess += CommandParser_OnExecuteSuccess;
            _commandParser.OnError += CommandParser_OnError;
		}

        #endregion
    }
}
