/*
 * Handles the callbacks that the JavaScript command parser raises from the reader's web view, and
 * turns them into reader state and on-screen feedback. Chapter and page callbacks update the
 * position fields, save the last position and feed reading-time statistics. UpdatePositionInfo
 * then turns those fields into a book page number, the seek-bar progress and the remaining-chapter
 * text. Link, image, font, settings and error callbacks drive navigation, the image zoom and the
 * progress indicator. The selection callbacks, the mark bar and the overlay touch handlers work
 * together to pick text and save it as a quote. View work is wrapped in RunOnUiThread and usually
 * checks _disposing first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralmetra.Activities.WP7Epub
{
    using System;
    using System.IO;
    using System.Threading;

    using global::Android.Content;
    using global::Android.Views;
    using global::Android.Widget;

    using Ralmetra.Core.AudioPlayer.Services;
    using Ralmetra.Core.Epub;
    using Ralmetra.Core.Epub.Extensions;
    using Ralmetra.Core.Epub.Reader;
    using Ralmetra.Core.Epub.Reader.Container;
    using Ralmetra.Core.Utils.Diag;
    using Ralmetra.Extensions;
    using Ralmetra.Fragments;
    using Ralmetra.Mobile.Dialogs;
    using Ralmetra.Mobile.IoC;
    using Ralmetra.Mobile.Localization;
    using Ralmetra.Reader.Db;
    using Ralmetra.Reader.Db.Configuration;
    using Ralmetra.Reader.Db.Documents;
    using Ralmetra.Reader.Db.SearchExtension.UserItems;
    using Ralmetra.Reader.Db.UserItems;
    using Ralmetra.Reader.Utils;
    using Ralmetra.Reader.Utils.Db;

    using System.Drawing;

    using Stream = System.IO.Stream;

    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener, BookImageZoomFragment.IBookImageZoomFragmentListener
    {
        #region Event Handlers

        /// <summary>
        /// Detaches every handler this class put on _commandParser. The flag check means it only
        /// unsubscribes after the subscriptions were made and the parser exists.
        /// </summary>
        private void CleanupJsCallbacks()
        {
            if (_commandParser == null || !_cmdParserJsCallbacksInitialized)
            {
                return;
            }

            _commandParser.OnChapterInitialized -= CommandParser_OnChapterInitialized;
            _commandParser.OnFontFamilySet -= CommandParser_OnFontFamilySet;
            _commandParser.OnFontSizeSet -= CommandParser_OnFontSizeSet;
            _commandParser.OnHtmlReady -= CommandParser_OnHtmlReady;
            _commandParser.OnNextChapterRequested -= CommandParser_OnNextChapterRequested;
            _commandParser.OnNightModeChanged -= CommandParser_OnNightModeChanged;
            _commandParser.OnPageChanged -= CommandParser_OnPageChanged;
            _commandParser.OnPrevChapterRequested -= CommandParser_OnPrevChapterRequested;
            _commandParser.OnRepositionFixer -= CommandParser_OnRepositionFixer;
            _commandParser.OnScriptError -= CommandParser_OnScriptError;
            _commandParser.OnScriptWarning -= CommandParser_OnScriptWarning;
            _commandParser.OnSettingsSet -= CommandParser_OnSettingsSet;
            _commandParser.OnLinkClicked -= CommandParser_OnLinkClicked;
            _commandParser.OnImageDoubleClicked -= CommandParser_OnImageDoubleClicked;
            _commandParser.OnCommandReceived -= CommandParser_OnCommandReceived;

            _commandParser.OnSelectionStarted -= CommandParser_OnSelectionStarted;
            _commandParser.OnSelectionChanged -= CommandParser_OnSelectionChanged;
            _commandParser.OnTextSelected -= CommandParser_OnTextSelected;
            _commandParser.OnHighlightedCount -= CommandParser_OnHighlightedCount;

            _commandParser.OnVisibleRange -= CommandParser_OnVisibleRange;

            _commandParser.OnExecuteSuccess -= CommandParser_OnExecuteSuccess;
            _commandParser.OnExecuteError -= CommandParser_OnExecuteError;
        }

        /// <summary>
        /// Runs when the parser reports the chapter HTML as ready. It first pushes the
        /// soft-hyphenation hint and the screen size to the script, then fills the title and author
        /// views on the UI thread.
        /// </summary>
        private void CommandParser_OnHtmlReady()
        {
            JsSetSoftHyphenationHint(_currentChapter.UsesSoftHyphenation);
            JsUpdateScreenSize(true);

            this.RunOnUiThread(() =>
                {
                    if (_disposing)
                    {
                        return;
                    }
                    // With no opened library document, the title falls back to the intent file
                    // name without its extension. For example, a path ending in "x.epub" is shown
                    // as "x" in quotes.
                    var issueDisplayName = _openedEpub != null
                        ? Issue.getDisplayName(_openedEpub.VersionInfo)
                        : Path.GetFileNameWithoutExtension(Intent.Data.Path);

                    BookTitle.Text = string.Format("\"{0}\"", issueDisplayName);

                    // The author view may be missing from the layout. Without a document, it is
                    // hidden rather than left holding old text.
                    if (BookAuthor != null)
                    {
                        if (_openedEpub != null)
                        {
                            BookAuthor.Text = _openedEpub.DocumentAuthor;
                        }
                        else
                        {
                            BookAuthor.Visibility = ViewStates.Invisible;
                        }
                    }
                });
        }

        /// <summary>
        /// Called once the script has laid out a chapter. It marks the viewer as ready, settles the
        /// position or resets the estimator, and refreshes page counts, time statistics, night mode
        /// and any pending post-load action.
        /// </summary>
        private void CommandParser_OnChapterInitialized(CurrentPositionData data)
        {
            Log.Verbose(this, "commandParser_OnChapterInitialized first=" + data.FirstVisibleWordIndex + " last="
                                    + data.LastVisibleWordIndex + " lastVisibleIdx=" + data.LastVisibleWordIndex);
            if (_disposing)
            {
                return;
            }
            // Clearing _loadingChapter lets OnNextChapterRequested and OnPrevChapterRequested be
            // accepted again, since both bail out while it is set.
            _viewerInitialized = true;
            _loadingChapter = false;
            _chapterLoadInProgress = false;

                // When page counts are flagged for refresh, only the estimator is reset. Otherwise
                // the position comes from the chapter's current byte and page offsets and is saved
                // and sent.
                if (_refreshPageCount)
                {
                    _epub.Estimator.Reset(new ConfigChangedEventArgs() { Type = ConfigChageType.FONT_FAMILY });
                }
                else
                {
                    _currPositionInChapter = _currentChapter.CurrentByteOffset;
                    _currPageInChapter = _currentChapter.CurrentPageOffset;
                    _currPageInChunk = 0;
                    // encodeLastPos packs the spine index and the byte offset into one value.
                    // Bookmarks and the back stack use the same encoding, so their values can be
                    // compared directly.
                    _lastPosEncoded = VersionInfo.encodeLastPos((short) _currentChapter.OriginalChapter.SpineIndex, (int) _currPositionInChapter);

                    SaveLastPosition();
                    if (_openedEpub != null)
                    {
                        BookPositionService.SendPositionWithDelay(_openedEpub.Id, BookPositionRequestOwnerId,
                                                                  SendPositionDelay);
                    }
               }

            // The script reports pages for the loaded chunk only. That count updates the chapter,
            // then the original chapter's actual page count, and then the book-wide estimator.
            _totalPagesInChunk = data.PageInChapter;
            _currentChapter.UpdatePageCount(data.PageInChapter);
            _currentChapter.OriginalChapter.SetActualPageCount(_currentChapter.TotalPages);

            _epub.Estimator.UpdateEstimation(_currentChapter.OriginalChapter);

            RunOnUiThread(() => BookChapter.Text = _currentChapter.OriginalChapter.Title);

            // Converts the script's words-till-chunk-end into words till the end of the whole
            // chapter, for the time-to-read display.
            _wordsTillChapterEnd = _currentChapter.GetWordsTillEnd(data.WordsTillChunkEnd);

            UpdatePositionInfo(true);

            if (_timeStats != null && _openedEpub != null)
            {

                // Word indices from the script are relative to the chunk. Adding the chunk's
                // WordCountOffset makes them relative to the chapter: with an offset of 1200, a
                // first index of 5 becomes 1205.
                int firstVisibleWordIndex = data.FirstVisibleWordIndex;
                int lastVisibleWordIndex = data.LastVisibleWordIndex;

                firstVisibleWordIndex += _currentChapter.CurrentChunk.WordCountOffset;
                lastVisibleWordIndex += _currentChapter.CurrentChunk.WordCountOffset;

                // DateTime.MinValue means no page has been timed yet. Otherwise, the time spent on
                // the previous page is credited before the new chapter is entered.
                if (_pageDisplayedTime != DateTime.MinValue)
                {
                    _timeStats.UpdateWordCount(firstVisibleWordIndex, lastVisibleWordIndex,
                                               DateTime.Now.Subtract(_pageDisplayedTime).Ticks, false);
                }
                // CurrentReadProgress reads the seek bar that UpdatePositionInfo set just above.
                _bookReadProgress = CurrentReadProgress;
                _timeStats.EnteredChapter(_openedEpub.VersionInfo.ReadRegionsData,
                                    (short)_currentChapter.OriginalChapter.SpineIndex, _currentChapter.WordCount);
            }

            // Night mode is sent again after each chapter load so the script matches the current
            // config.
            JsSetNightMode(Config.Instance.ViewerSettings.Mode == ViewerMode.Dark);

            // A pending post-load action only runs when the chapter has more than one page or
            // running is forced; otherwise only the progress view is hidden.
            // _hideProgressOnPageChanged makes the next page change hide the progress view.
            if (_runOnChapterLoaded != null)
            {
                _hideProgressOnPageChanged = true;
                if (data.PageInChapter > 1 || _forceRunOnChapterLoaded)
                {
                    _runOnChapterLoaded(_onChapterLoadedArg);
                }
                else
                {
                    RunOnUiThread(() => HideProgress());
                }
            }
            else
            {
                UpdateCurrentBookmarks(data);
                // While a font change is in flight, the progress view stays up. OnFontSizeSet and
                // OnFontFamilySet clear _updatingFont and hide it.
                if (_updatingFont)
                {
                    return;
                }
                RunOnUiThread(() => HideProgress());
            }
        }

        /// <summary>
        /// A double tap on an image opens it in the zoom view. Anywhere else it toggles text
        /// selection, except while the search bar is shown.
        /// </summary>
        private void CommandParser_OnImageDoubleClicked(bool found, int x, int y, string imgSrc)
        {
            RunOnUiThread(() =>
            {
                if (_disposing)
                    return;

                if (found)
                {
                    var img = OpenEpubImage(imgSrc);
                    if (img != null)
                        ShowImageInZoom(img);
                }
                else
                {
                    if (_searchState.IsSearchBarVisible)
                        return;

                    if (!_inSelectionMode)
                        JsStartTextSelection(x, y);
                    else
                        StopSelectingText();
                }
            });
        }

        /// <summary>
        /// _processingLink is set at once, on the calling thread. For a found link it stays true
        /// for one second after handling; otherwise it is cleared right away.
        /// </summary>
        private void CommandParser_OnLinkClicked(bool found, int x, int y, string href)
        {
            _processingLink = true;
            RunOnUiThread(() =>
            {
                try
                {
                    if (_disposing)
                        return;

                    if (found)
                    {
                        // Mail links are tried first. Other links pass through IgnoreLink and are
                        // then posted to GoToLink.
                        Webview.UrlClicked();
                        if (!TryOpenEmail(href))
                        {
                            if (!IgnoreLink(href))
                            {
                                RunOnUiThread(() => GoToLink(href));
                            }
                        }
                    }
                }
                finally
                {
                    if (found)
                    {
                        _handler.PostDelayed(() => _processingLink = false, 1000);
                    }
                    else
                    {
                        _processingLink = false;
                    }
                }
            });
        }

        /// <summary>
        /// Returns true only when href, lowercased, starts with MailProtoPrefix, contains "@", and
        /// a send-to activity starts. A failure is logged and returns false, so the caller treats
        /// href as a normal link.
        /// </summary>
        private bool TryOpenEmail(string href)
        {
            if (!string.IsNullOrEmpty(href) && href.ToLower().StartsWith(MailProtoPrefix) && href.Contains("@"))
            {
                var address = href.Substring(MailProtoPrefix.Length);
                try
                {
                    global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(href);
                    Intent intent = new Intent(Intent.ActionSendto, uri);

                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    AddToActionsLog("TryOpenEmail: {0}\n{1}", ex.Message, ex.StackTrace);

                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The script confirms that settings were applied, so page counts are no longer pending a
        /// refresh and the progress view is hidden.
        /// </summary>
        private void CommandParser_OnSettingsSet(bool obj)
        {
            this.RunOnUiThread(() =>
            {
                if (_disposing)
                    return;
                _refreshPageCount = false;
                HideProgress();
            });
        }

        private void CommandParser_OnScriptWarning(string msg)
        {
            LogEpubEvent(string.Format("JS WARN: {0}", msg));
        }

        /// <summary>
        /// A script error is logged and handled as a pagination failure carrying the script line
        /// number.
        /// </summary>
        private void CommandParser_OnScriptError(string msg, int line)
        {
            LogEpubEvent(string.Format("JS ERROR: {0}, line={1}", msg, line));

            RunOnUiThread(
                () => HandlePaginationFailure(new ScriptExecutionException {Line = line}));
        }

        /// <summary>
        /// top is a vertical coordinate from the script. LastLineFixer is sized to cover from there
        /// to the bottom of the web view: with a height of 800 and top 760 it becomes 40. A top at
        /// or below the bottom gives 0.
        /// </summary>
        private void CommandParser_OnRepositionFixer(int top)
        {
            RunOnUiThread(
                () =>
                    {
                        if (_disposing)
                            return;

                        int height = 0;
                        if (top < Webview.Height)
                        {
                            height = Webview.Height - top;
                        }

                        LastLineFixer.Visibility = ViewStates.Visible;
                        var lp = LastLineFixer.LayoutParameters;
                        lp.Height = height;
                        LastLineFixer.LayoutParameters = lp;
                    });
        }

        /// <summary>
        /// The _loadingChapter check runs on the UI thread, so repeated requests load only one
        /// chapter. _ignoreBackStack makes StoreBackStackPosition skip recording this move.
        /// </summary>
        private void CommandParser_OnPrevChapterRequested()
        {
            RunOnUiThread(() =>
                {
                    if (_disposing)
                        return;
                    if (_loadingChapter)
                        return;

                    _loadingChapter = true;
                    _ignoreBackStack = true;
                    this.RunOnUiThread(() => LoadPreviousChapter(1));
                });
        }

        /// <summary>
        /// Runs on every page turn. It credits reading time to the page just left, stores and sends
        /// the new position, and schedules a visible-range query.
        /// </summary>
        private void CommandParser_OnPageChanged(CurrentPositionData data)
        {
            Log.Verbose(this, "commandParser_OnPageChanged first=" + data.FirstVisibleWordIndex
                              + " last=" + data.LastVisibleWordIndex);
            // A fresh token invalidates any visible-range reply still pending from an earlier
            // page, because OnVisibleRange only accepts a reply whose token matches.
            string rangeToken = Guid.NewGuid().ToString("N");
            _visibleRangeToken = rangeToken;
            _visibleRangeValid = false;

            RunOnUiThread(() =>
                {
                    if (_disposing)
                        return;

                    if (_hideProgressOnPageChanged)
                    {
                        HideProgress();
                        _hideProgressOnPageChanged = false;
                    }

                    // The web view is shown when there is no search state or the search is
                    // visible, unless the contents fragment covers it.
                    if (_searchState == null || IsSearchVisible)
                    {
                        if (!IsTocFragmentVisible)
                            Webview.Visibility = ViewStates.Visible;
                    }
                    DateTime nDisplayed = DateTime.Now;

                    if (_timeStats != null)
                    {
                        if (_pageDisplayedTime != DateTime.MinValue)
                        {
                            var firstVisibleWordIndex = data.FirstVisibleWordIndex +
                                                        _currentChapter.CurrentChunk.WordCountOffset;
                            var lastVisibleWordIndex = data.LastVisibleWordIndex +
                                                       _currentChapter.CurrentChunk.WordCountOffset;
                            var ticks = nDisplayed.Subtract(_pageDisplayedTime).Ticks;
                            AddToActionsLog("commandParser_OnPageChanged first=" + firstVisibleWordIndex
                                                + " last=" + lastVisibleWordIndex
                                                + " prevPageTicks=" + ticks);
                            // If the statistics reject the word range, the error is reported and
                            // the rest of this update is skipped, so the new position is not saved
                            // here.
                            try
                            {
                                _timeStats.UpdateWordCount(firstVisibleWordIndex,
                                                           lastVisibleWordIndex,
                                                           ticks, false);
                            }
                            catch (ArgumentException e)
                            {
                                SendReport(e);
                                return;
                            }
                        }
                        // The display time is reset only when statistics exist; it starts timing
                        // the page now shown.
                        _pageDisplayedTime = nDisplayed;
                    }

                    _currPositionInChapter = data.PositionInFile;
                    _positionModified = true;
                    _lastPosEncoded = VersionInfo.encodeLastPos((short) _currentChapter.OriginalChapter.SpineIndex,
                                                                (int) _currPositionInChapter);
                    SaveLastPosition();
                    // The page in the chapter is the chunk's page offset plus the page within the
                    // chunk: an offset of 12 and page 3 give 15.
                    _currPageInChapter = _currentChapter.CurrentPageOffset + data.PageInChapter;
                    _currPageInChunk = data.PageInChapter;
                    _wordsTillChapterEnd = _currentChapter.GetWordsTillEnd(data.WordsTillChunkEnd);
                    UpdatePositionInfo(true);
                    _bookReadProgress = CurrentReadProgress;
                    UpdateCurrentBookmarks(data);

                    // After three seconds, the script is asked for the visible word range, but
                    // only if no later page change has replaced the token.
                    _handler.PostDelayed(() =>
                        {
                            if (rangeToken == _visibleRangeToken)
                            {
                                JsReportVisibleRange(_visibleRangeToken);
                            }
                        }, 3000);

                    if (_openedEpub != null)
                    {
                        BookPositionService.SendPositionWithDelay(_openedEpub.Id, BookPositionRequestOwnerId,
                                                                  SendPositionDelay);
                    }
                });
        }

        /// <summary>
        /// The script confirmed the night-mode switch, so the progress view can go.
        /// </summary>
        private void CommandParser_OnNightModeChanged(bool obj)
        {
            RunOnUiThread(() => HideProgress());
        }

        private void CommandParser_OnNextChapterRequested()
        {
            this.RunOnUiThread(() =>
                {
                    if (_disposing)
                        return;
                    if (_loadingChapter)
                        return;

                    _loadingChapter = true;
                    _ignoreBackStack = true;
                    this.RunOnUiThread(() => LoadNextChapter(1));
                });
        }

        /// <summary>
        /// Either font acknowledgement ends the font update: both flags are cleared so
        /// OnChapterInitialized stops leaving the progress view up.
        /// </summary>
        private void CommandParser_OnFontSizeSet(int obj)
        {
            RunOnUiThread(
                () =>
                    {
                        if (_disposing)
                            return;
                        _refreshPageCount = _updatingFont = false;
                        RunOnUiThread(() => HideProgress());
                    });
        }

        private void CommandParser_OnFontFamilySet(string obj)
        {
            this.RunOnUiThread(() =>
                {
                    if (_disposing)
                        return;
                    _refreshPageCount = _updatingFont = false;
                    RunOnUiThread(() => HideProgress());
                });
        }

        private void CommandParser_OnCommandReceived(string command)
        {
            LogDebugEpubEvent("js callback: " + command);
        }

        /// <summary>
        /// Looks up an image in the current chapter and fits it to the processor's content area.
        /// The resize runs on the thread pool; a missing image is only logged.
        /// </summary>
        private void CommandParser_OnImageLoadRequested(int imageIndex, string zipPath)
        {
            LogEpubEvent("load image " + zipPath);

            var imageData = _currentChapter.OriginalChapter.GetImage(zipPath);

            if (imageData == null || imageData.Image == null)
            {
                Log.Warning(this, "unable to find image in chapter: " + zipPath);
                return;
            }

            var size = imageData.FitToScreen(_controler.HtmlProcessor.EffectiveContentWidth,
                                             _controler.HtmlProcessor.EffectiveContentHeight);

            // The state array order (image, size, index) must match the casts by index in
            // GetImageContentResized.
            var state = new object[] { imageData, size, imageIndex };
            ThreadPool.QueueUserWorkItem(GetImageContentResized, state);
        }

        /// <summary>
        /// Runs on a pool thread. It re-encodes the image at the fitted size, wraps the bytes in a
        /// data URL such as "data:image/png;base64,...", and queues JsLoadImage with the URL and
        /// image index. Failures are only logged.
        /// </summary>
        private void GetImageContentResized(object o)
        {
            var args = (object[])o;
            var imageData = (ImageData)args[0];
            var size = (ImageSize)args[1];
            var imageIndex = (int)args[2];

            try
            {
                var bytes = (_controler.HtmlProcessor as AndroidChapterProcessor).OptimizeImage(imageData.Image, size, null);
                var url = new StringBuilder("data:")
                    .Append(imageData.Image.MediaType)
                    .Append(";base64,")
                    .Append(Convert.ToBase64String(bytes));

                var state = new object[] { url.ToString(), imageIndex };

                ThreadPool.QueueUserWorkItem(JsLoadImage, state);
            }
            catch (Exception ex)
            {
                Log.Warning(this, "failed to get image content: {0}", ex);
            }
        }

        /// <summary>
        /// Stores the first and last visible word indices only when the token matches the one from
        /// the latest page change; stale replies are dropped.
        /// </summary>
        private void CommandParser_OnVisibleRange(string token, int first, int last)
        {
            Log.Verbose(
                this,
                "commandParser_OnVisibleRange token={0} first={1} last={2}",
                token,
                first,
                last);
            if (_visibleRangeToken == token)
            {
                Log.Verbose(this, "visible range token valid");

                _visibleRangeFirstIdx = first;
                _visibleRangeLastIdx = last;

                _visibleRangeValid = true;
            }
        }

        #endregion

        #region MarkBar

        /// <summary>
        /// The mark-bar views are looked up on each access rather than cached.
        /// </summary>
        private ImageButton MarkBarBackButton
        {
            get { return FindViewById<ImageButton>(Resource.Id.MarkBarBackButton); }
        }

        private ImageButton MarkBarApplyButton
        {
            get { return FindViewById<ImageButton>(Resource.Id.MarkBarApplyButton); }
        }

        private ViewGroup MarkBarLayout
        {
            get { return FindViewById<ViewGroup>(Resource.Id.MarkBarLayout); }
        }

        /// <summary>
        /// EnterSelectionMode calls this every time. The lock and the flag make the background and
        /// the click handlers get set up only once.
        /// </summary>
        private void InitializeMarkBar()
        {
            lock (_markBarInitLock)
            {
                if (_markBarInitialized)
                {
                    return;
                }
                MarkBarLayout.SetTopBarBackground();

                MarkBarBackButton.Click += MarkBarBackButton_Click;
                MarkBarApplyButton.Click += MarkBarApplyButton_Click;

                _markBarInitialized = true;
            }
        }

        private void MarkBarApplyButton_Click(object sender, EventArgs e)
        {
            // The limit is on the count the script reports through OnHighlightedCount. Above 200,
            // a toast is shown and selection mode stays active.
            if (_highlightCount > 200)
            {
                DialogService.ShowToast(StringResources.SelectedQuoteTooLong, 2000);
                return;
            }

            // Apply passes true to StopSelectingText and Back passes false; the flag goes on to
            // JsExitTextSelection.
            StopSelectingText(true);
        }

        private void MarkBarBackButton_Click(object sender, EventArgs e)
        {
            StopSelectingText(false);
        }

        #endregion
        #region JsCommandParser callbacks

        /// <summary>
        /// A non-empty id means the script is tracking a selection change. While set, overlay moves
        /// go to JsTrackSelection instead of scrolling.
        /// </summary>
        private void CommandParser_OnSelectionChanged(string id)
        {
            _trackingSelectionChange = !string.IsNullOrEmpty(id);
        }

        private void CommandParser_OnSelectionStarted()
        {
            EnterSelectionMode();
        }

        /// <summary>
        /// fp is the chapter byte offset where the selection starts; a negative value saves
        /// nothing. The quote gets a new GUID, its position uses the bookmark encoding, and its
        /// text is HTML-decoded with soft hyphens removed.
        /// </summary>
        private void CommandParser_OnTextSelected(int fp, string selectedText)
        {
            if (fp < 0)
            {
                return;
            }

            long position = VersionInfo.encodeLastPos((short)_currentChapter.OriginalChapter.SpineIndex,
                                                                fp);

            var quote = UserItemFactory.CreateQuote(_openedEpub.VersionInfo, Guid.NewGuid().ToString());
            quote.TextStart = position;
            quote.Text = UrlUtils.DecodeHtml(selectedText).RemoveShy();
            UserItem.update(NotesTab.Quotes,
                            quote);

            RalmetraApplication.GASendEvent("Book", "SaveQuote", _openedEpub.DocumentName, 0L);

            DialogService.ShowToast(StringResources.quote_added, 2000);
        }

        private void CommandParser_OnHighlightedCount(int count)
        {
            _highlightCount = count;
        }

        #endregion

        #region Selection Logic

        /// <summary>
        /// Needs an open document and chapter. It resets the highlight count and, on the UI thread,
        /// shows the overlay and a 60% opaque mark bar. The wrapper stops intercepting touches so
        /// the overlay gets them.
        /// </summary>
        private void EnterSelectionMode()
        {
            if (_openedEpub == null || _currentChapter == null)
            {
                return;
            }

            _inSelectionMode = true;
            _highlightCount = 0;
            RunOnUiThread(() =>
            {
                InitializeMarkBar();

                HideBookMenu();

                WebWrapper.MustInterceptTouchEvents = false;
                SelectionOverlay.Visibility = ViewStates.Visible;

                MarkBarLayout.Visibility = ViewStates.Visible;
                ViewExtensions.SetAlphaCompat(MarkBarLayout, 0.6f);
            });

            RalmetraApplication.GASendEvent("Book", "AddQuote", string.Empty, 0L);
        }

        /// <summary>
        /// The flag makes repeated exits harmless, and the overlay, mark bar and touch interception
        /// return to reading mode.
        /// </summary>
        private void ExitSelectionMode()
        {
            if (!_inSelectionMode)
            {
                return;
            }
            _inSelectionMode = false;

            RunOnUiThread(() =>
            {
                WebWrapper.MustInterceptTouchEvents = true;
                SelectionOverlay.Visibility = ViewStates.Gone;

                ViewExtensions.ClearAlphaCompat(MarkBarLayout);
                MarkBarLayout.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Ends any script-side tracking first, then restores the views, then tells the script to
        /// leave selection.
        /// </summary>
        private void StopSelectingText(bool fireEvent = false)
        {
            if (_trackingSelectionChange)
            {
                JsStopSelectionTracking();
                _trackingSelectionChange = false;
            }
            ExitSelectionMode();
            JsExitTextSelection(fireEvent);
        }

        #endregion

        #region SelectionOverlay Handlers

        /// <summary>
        /// The pointer leaving the overlay ends tracking the same way a release does.
        /// </summary>
        void SelectionOverlay_Leave(PointF point)
        {
            SelectionOverlay_Up(point);
        }

        /// <summary>
        /// While tracking, points reach the script at most once per 250 ms. Otherwise a vertical
        /// drag scrolls by the change since the last point: from 300 to 280 scrolls by 20.
        /// </summary>
        void SelectionOverlay_Move(PointF point)
        {
            if (_trackingSelectionChange)
            {
                if ((DateTime.Now - _lastSelectionMove).TotalMilliseconds >= 250)
                {
                    JsTrackSelection(point.X, point.Y);
                    _lastSelectionMove = DateTime.Now;
                }
            }
            else
            {
                float scrollBy = _prevMousePosY - point.Y;
                _prevMousePosY = point.Y;

                JsScrollBy(scrollBy);
            }
        }

        /// <summary>
        /// Only ends tracking when in selection mode and tracking is active.
        /// </summary>
        void SelectionOverlay_Up(PointF point)
        {
            if (!_inSelectionMode)
            {
                return;
            }
            if (!_trackingSelectionChange)
            {
                return;
            }

            JsStopSelectionTracking();
            _trackingSelectionChange = false;
        }

        /// <summary>
        /// Stores the Y baseline for the scroll deltas in Move and asks the script whether the
        /// touch hits the selection, which may raise OnSelectionChanged.
        /// </summary>
        void SelectionOverlay_Down(PointF point)
        {
            if (!_inSelectionMode)
            {
                return;
            }
            _prevMousePosY = point.Y;
            JsCheckForSelectionChange(point.X, point.Y);
        }

        #endregion

        /// <summary>
        /// Any successful command resets the consecutive-error counter. _errLock is shared with
        /// OnExecuteError.
        /// </summary>
        private void CommandParser_OnExecuteSuccess()
        {
            lock (_errLock)
            {
                _consecutiveErrCount = 0;
            }
        }

        /// <summary>
        /// The logged command is cut to 100 characters. The sixth failure in a row is handled as a
        /// pagination failure with no retry; earlier failures retry the command, outside the lock.
        /// </summary>
        private void CommandParser_OnExecuteError(Exception error, string command, bool canCancelWithoutCtx)
        {
            LogEpubEvent(string.Format("failed to execute command [{0}]: {1}", command.Length > 100 ? command.Substring(0, 100) : command, error));
            lock (_errLock)
            {
                _consecutiveErrCount++;

                if (_consecutiveErrCount > 5)
                {
                    LogEpubEvent("reached max number of consecutive errors");
                    RunOnUiThread(() =>
                        HandlePaginationFailure(error)
                    );

                    return;
                }
            }

            TryCallJs(command);
        }

        private void CommandParser_OnError(Exception error)
        {
            HandlePaginationFailure(error);
        }

        /// <summary>
        /// Works out the current book page from the chapter's page range, the chunk's share of the
        /// chapter and the page within the chunk, then updates the page label, seek bar,
        /// chapter-remaining text and bookmark button. It returns early while disposing, when
        /// chapter data is missing, or when the estimator is not a ConstBookLengthPageEstimator.
        /// </summary>
        private void UpdatePositionInfo(bool setTimeData)
        {
            if (_disposing || _epub?.Estimator == null || _currentChapter?.OriginalChapter == null || _currentChapter.CurrentChunk == null)
            {
                return;
            }

            var estimator = _epub.Estimator as ConstBookLengthPageEstimator;

            if (estimator == null)
                return;

            Ralmetra.Core.Epub.Reader.Container.ConstBookLengthPageEstimator.ChapterPageInfo chInfo = null;

            try
            {
                chInfo = estimator.GetChapterPageInfo(_currentChapter.OriginalChapter);
            }
            catch (Exception ex)
            {
                // Estimator failures are reported with the reader's report text and then rethrown.
                IoCContainer.Instance.Resolve<ILogService>().Report(ex, "Log", GetReportText());
                throw;
            }

            if (chInfo == null)
            {
                return;
            }

            float chunkPercentOffsetInChapter = _currentChapter.CurrentChunk.PercentOffsetInChapter;
            // The last chunk ends at the end of the chapter (1.0); any other chunk ends where the
            // next one starts.
            double chunkEndPercentOffsetInChapter = 1;

            var chunks = _currentChapter.GetChunks();
            if (chunks == null || chunks.Length == 0)
                return;

            var chunkIdx = Array.IndexOf(chunks, _currentChapter.CurrentChunk);

            if (chunkIdx + 1 < _currentChapter.ChunkCount)
            {
                chunkEndPercentOffsetInChapter = chunks[chunkIdx + 1].PercentOffsetInChapter;
            }

            // Example: a chunk spans 0.5 to 0.75 of the chapter and the reader is on page 2 of 4
            // (_currPageInChunk 1). pageNumInChunk is 0.5 and offset is 0.625. With StartPage 100
            // and PageCount 9, the page is 100 + 0.625 * 8 = 105.
            var pageNumInChunk = (_currPageInChunk + 1) / (double)_totalPagesInChunk;

            var offset = chunkPercentOffsetInChapter + (chunkEndPercentOffsetInChapter - chunkPercentOffsetInChapter) * pageNumInChunk;

            double pageNumber = chInfo.StartPage + offset * (chInfo.PageCount - 1);

            _currPageNumber = (int)pageNumber;

            // A zero page total for the chunk makes the division give infinity; the label, seek
            // bar and chapter text are then left as they were.
            if (!Double.IsInfinity(pageNumber))
            {
                _totalPagesInBook = _epub.Estimator.TotalPages;
                RunOnUiThread(() =>
                {
                    if (BookPosPageNum != null && _epub != null && _epub.Estimator != null)
                    {
                        BookPosPageNum.Text = string.Format(StringResources.PageNoOfTotalPagesFmt,
                                                            (int)pageNumber,
                                                            _epub.Estimator.TotalPages);
                    }
                });

                // The fraction of the book is clamped to 0..1 and shown in steps of 1/10000:
                // 0.4321 sets progress to 4321.
                double percent = (double)pageNumber / _epub.Estimator.TotalPages;

                percent = Math.Min(Math.Max(percent, 0), 1);

                RunOnUiThread(
                    () =>
                        {
                            if (SeekProgress != null)
                            {
                                SeekProgress.Progress = (int)(percent * 10000);
                            }
                        });

                // Pages left after the current one, floored at 0; 0 shows the last-page text
                // instead of a count.
                var toEnd = (int)Math.Max(chInfo.LastPage - pageNumber - 1, 0);
                if (setTimeData)
                {
                    RunOnUiThread(() =>
                                      {
                                          if (BookPosInChapter != null)
                                        {
                                            if (Config.Instance.ViewerSettings.ShowTimeTillChapterEnd)
                                            {
                                                BookPosInChapter.Text =
                                                    TimeMeasureHelper.GetTimeToRead(_wordsTillChapterEnd,
                                                                                    _timeStats).LgmFormat();
                                            }
                                            else
                                            {
                                                if (toEnd > 0)
                                                {
                                                    BookPosInChapter.Text = string.Format(
                                                        StringResources.ReaderNumChapterPagesToGo, toEnd);
                                                }
                                                else
                                                {
                                                    BookPosInChapter.Text = StringResources.ReaderLastPageOfChapter;
                                                }
                                            }
                                        }
                                    });
                }

                UpdateChapterStatus(SeekProgress, percent * 100, true);
            }
            // The bookmark button shows as selected only when a bookmark sits at exactly the
            // current encoded position.
            RunOnUiThread(
                () =>
                    {
                        if (AddBookmarkButton != null)
                        {
                            AddBookmarkButton.Selected = GetCurrentPageBookmark() != null;
                        }
                    });
        }

        /// <summary>
        /// A whole percent from the seek bar: progress 4321 of a maximum of 10000 gives 43.
        /// </summary>
        private int CurrentReadProgress
        {
            get
            {
                return (int)Math.Round((100.0 * SeekProgress.Progress / SeekProgress.Max));
            }
        }

        /// <summary>
        /// Searches this version's bookmarks and returns the first whose TextStart equals the
        /// encoded current byte offset, or null when no document or chapter is open.
        /// </summary>
        private IBookmark GetCurrentPageBookmark()
        {
            if (_openedEpub == null || _currentChapter == null)
                return null;

            var lastPos = VersionInfo.encodeLastPos((short) _currentChapter.OriginalChapter.SpineIndex,
                                                (int) _currPositionInChapter);
            return UserItemSearch.search(new UserItemSearchArgument()
                {
                    Sort = UserItemSortOrder.TextStart,
                    Type = UserItemType.Bookmark,
                    VersionFilter = _openedEpub.VersionInfo
                }).Cast<IBookmark>().Where(x => x.TextStart == lastPos).FirstOrDefault();
        }

        /// <summary>
        /// Records the current position for the go-back button. A set _ignoreBackStack skips one
        /// call and is then cleared.
        /// </summary>
        private void StoreBackStackPosition()
        {
            if (_currentChapter == null)
                return;

            if (_disposing)
                return;

            if (_ignoreBackStack)
            {
                _ignoreBackStack = false;
                return;
            }

            var backPosition = VersionInfo.encodeLastPos((short)_currentChapter.OriginalChapter.SpineIndex,
                                                         (int)_currPositionInChapter);

            // Removing before adding moves a repeated position to the end, so each position
            // appears once with the newest last. The oldest entries are trimmed beyond
            // MaxBackStack.
            _goBackStack.Remove(backPosition);
            _goBackStack.Add(backPosition);

            while (_goBackStack.Count > MaxBackStack)
            {
                _goBackStack.RemoveAt(0);
            }

            RunOnUiThread(() => GoBackButton.Enabled = true);
        }
    }
}
