/*
 * Drives the reader's embedded WebView, its progress overlay, in-book search navigation and
 * bookmark state. Each Js* helper builds a JavaScript call, escaping or formatting its arguments.
 * It passes the call to TryCallJs, which runs it on the UI thread once the WebView client is ready
 * and queues it otherwise. Progress show and hide share _progressLayerLock and a few flags, so a
 * settings popup dismissed while loading is reopened afterwards. Search walks _searchState's
 * cached matches and asks TextFinder for more at the end of the list. Bookmarks for the visible
 * range are looked up only after the manager's load task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Search;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Fragments.Styles;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.WindowsPhone.Main.Epub;
using Square.Picasso;

namespace Ralmetra.Activities.WP7Epub {
    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener, BookImageZoomFragment.IBookImageZoomFragmentListener {
        #region Public Methods

        /// <summary>
        /// Any dialog already shown is hidden before the new one opens, so only one progress dialog
        /// is up at a time. The view changes are posted to the UI thread. If the settings popup is
        /// open, it is dismissed and flags record whether to reopen it, and whether to reopen
        /// font-face setup, when HideProgress runs.
        /// </summary>
        private void ShowOpenProgress(string txt, bool showLoadingPanel = true)
        {
            Log.Verbose(this, $"ShowOpenProgress started txt={txt} showLoadingPanel={showLoadingPanel}");
            Action showProgress = () =>
            {
                DialogService.ShowProgressDialog(null, txt);
                RunOnUiThread(() =>
                {
                    if(showLoadingPanel)
                    {
                        LoadingPanel.Visibility = ViewStates.Visible;
                    }
                    HidePositionChoose(true);
                    if(PopupIsShowing)
                    {
                        _showFontFaceSetupOnHideProgress = Popup.FontFaceSetupShown;
                        Popup.Dismiss();
                        _restorePopupOnHideProgress = true;
                    }
                });
            };
            // Shares its lock with HideProgress, so a hide and a show cannot interleave between
            // the hide-dialog and show-dialog calls.
            lock(_progressLayerLock)
            {
                DialogService.HideProgressDialog(null);
                showProgress();
            }
            Log.Verbose(this, "ShowOpenProgress finished");
        }

        /// <summary>
        /// Every failure, whether in the dialog service, on the UI thread or anywhere else, is only
        /// written to the verbose log and never rethrown. This keeps the method usable from catch
        /// blocks and callbacks.
        /// </summary>
        private void HideProgress( object owner = null )
        {
            Log.Verbose(this, "HideProgress started, waiting for lock");
            try
            {
                lock( _progressLayerLock )
                {
                    Log.Verbose(this, "HideProgress entered lock");
                    try
                    {
                        DialogService.HideProgressDialog(owner);
                    }
                    catch(Exception ex)
                    {
                        Log.Verbose(this, "HideProgress exception: " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }

                    Log.Verbose(this, "HideProgress called DialogService");
                    // The UI work is only posted while the lock is held and runs later, so the
                    // lock orders the posts rather than the UI changes themselves.
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            if(LoadingPanel != null)
                            {
                                // Hiding the loading panel also resets the full-refresh
                                // bookkeeping, so refresh counting starts over after each load.
                                _fullRefreshCounter = 0;
                                _lastFullRefreshReq = DateTime.Now;
                                LoadingPanel.Visibility = ViewStates.Gone;
                            }
                            // Reopens the popup that ShowOpenProgress dismissed, and then its
                            // font-face page if that was showing. Both flags are cleared so the
                            // popup is restored only once.
                            if(_restorePopupOnHideProgress)
                            {
                                ShowSettingsPopup();
                                if (_showFontFaceSetupOnHideProgress)
                                {
                                    Popup.ShowFontFaceSetup();
                                }
                                _restorePopupOnHideProgress = _showFontFaceSetupOnHideProgress = false;
                            }
                            RestoreViews();
                        }
                        catch(Exception ex)
                        {
                            Log.Verbose(this, "HideProgress exception on UI thread: " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch(Exception ex)
            {
                Log.Verbose(this, "HideProgress exception: " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                Log.Verbose(this, "HideProgress finished");
            }
        }

        /// <summary>
        /// Does nothing while the activity is being disposed. Otherwise the read view stays hidden
        /// under a visible search or TOC fragment, and the search bar is reshown at most once per
        /// request because the flag is cleared on every call.
        /// </summary>
        private void RestoreViews()
        {
            if( _disposing )
            {
                return;
            }

            if( IsSearchVisible || IsTocFragmentVisible )
            {
                HideReadView();
            }

            if( _restoreSearchBar )
            {
                ShowSearchBar();
            }
            _restoreSearchBar = false;
        }

        /// <summary>
        /// Whichever button the user picks, the activity ends. Positive sends a report first,
        /// through SendReport, which also calls Finish, and any other result finishes at once.
        /// </summary>
        private void ShowError( string msg, Exception ex )
        {
            HideProgress();
            string resMsg = msg + " " + StringResources.SendReportToRalmetraTeamQuestion;
            
                DialogService.ShowMessageDialog(resMsg, StringResources.Ok, StringResources.Cancel, StringResources.Error)
                    .SubscribeOn( ScheduleProvider.UiScheduler )
                    .ObserveOn( ScheduleProvider.UiScheduler )
                    .Subscribe( result => {
                        if ( result == DialogResult.Positive ) {
                            SendReport( ex );
                        } else {
                            Finish();
                        }
                    } );
        }

        private void SendReport(Exception e)
        {
            var txt = GetReportText();
            BlackBox.TrySendReport(e, txt);
            Finish();
        }

        /// <summary>
        /// Book details are written only when a book is open, with "NULL" standing in for a missing
        /// chapter or HTML processor. They are followed by a snapshot of the action log, taken
        /// under the same lock AddToActionsLog uses.
        /// </summary>
        private string GetReportText()
        {
            var txt = new System.Text.StringBuilder();
            txt.AppendLine("Opened book info:");
            if( _openedEpub != null )
            {
                var chapter = _currentChapter?.OriginalChapter;
                txt.AppendFormat("Chapter: {0}\r\n", chapter != null ? chapter.ToString() : "NULL");
                var hp = _controler?.HtmlProcessor;
                txt.AppendFormat("Settings: {0}\r\n", hp != null ? hp.CurrentConfig.ToString() : "NULL");
            }
            lock( _actionLog )
            {
                txt.AppendFormat("Actions [{0}]:\r\n", _actionLog.Count);
                foreach( var s in _actionLog )
                {
                    txt.AppendLine(s);
                }
            }
            return txt.ToString();
        }


        private void JsSetSoftHyphenationHint(bool hasShy)
        {
            try {
                // Passes the literal null rather than false when there is no soft hyphen.
                TryCallJs(string.Format("SetSoftHyphenCheck({0})", hasShy ? "true" : "null"), false);
            } catch { }
        }

        private void JsStartTextSelection(float x, float y)
        {
            try {
                // Invariant culture keeps '.' as the decimal separator. Under a comma-decimal
                // locale, 12.5 would format as "12,5" and be read by JavaScript as two separate
                // arguments.
                TryCallJs(string.Format("StartTextSelection({0},{1})", x.ToString(System.Globalization.CultureInfo.InvariantCulture), y.ToString(System.Globalization.CultureInfo.InvariantCulture)), false);
            }
            catch {
            }
        }

        private void JsTrackSelection(float x, float y)
        {
            try {
                TryCallJs(string.Format("trackSelectionChange({0},{1})", x.ToString(System.Globalization.CultureInfo.InvariantCulture), y.ToString(System.Globalization.CultureInfo.InvariantCulture)), false);
            }
            catch {
            }
        }

        private void JsScrollBy(float y)
        {
            try {
                TryCallJs(string.Format("ScrollBy({0})", y.ToString(System.Globalization.CultureInfo.InvariantCulture)), false);
            }
            catch {
            }
        }

        private void JsStopSelectionTracking()
        {
            try {
                TryCallJs("endSelectionChange()", false);
            }
            catch {
            }
        }

        private void JsExitTextSelection(bool fireEvent)
        {
            try {
                // bool.ToString() gives "True" or "False", so it is lowercased to form a
                // JavaScript boolean literal.
                TryCallJs(string.Format("EndSelectionText({0})", fireEvent.ToString().ToLower()), false);
            }
            catch {
            }
        }

        private void JsCheckForSelectionChange(float x, float y)
        {
            try {
                TryCallJs(string.Format("CheckForSelectionChange({0},{1})", x.ToString(System.Globalization.CultureInfo.InvariantCulture), y.ToString(System.Globalization.CultureInfo.InvariantCulture)), false);
            }
            catch {
            }
        }

        /// <summary>
        /// Escapes chapter HTML by hand so it fits inside a double-quoted JavaScript string sent
        /// through a javascript: URL.
        /// </summary>
        private void JsShowChapter(string content, string style, string cl)
        {
            Log.Verbose(this, "JsShowChapter");
            try {
                var sb = new System.Text.StringBuilder(content.Length);
                foreach(char c in content) {
                    switch(c) {
                        // Line breaks become spaces rather than escapes, which keeps the generated
                        // script on one line.
                        case '\n':
                        case '\r':
                            sb.Append(" ");
                            break;
                        case '"':
                            sb.Append("\\\"");
                            break;
                        case '\\':
                            sb.Append("\\\\");
                            break;
                        default:
                            if(c > 255) {
                                sb.Append(string.Format("\\u{0:X4}", (int)c));
                            } else {
                                sb.Append(c);
                            }
                            break;
                    }
                }
                // Style and class are escaped more lightly: backslashes and quotes are escaped,
                // and line breaks are removed instead of replaced.
                if(!string.IsNullOrEmpty(style))
                    style = new System.Text.StringBuilder(style).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", string.Empty).Replace("\n", string.Empty).ToString();
                if(!string.IsNullOrEmpty(cl))
                    cl = new System.Text.StringBuilder(cl).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", string.Empty).Replace("\n", string.Empty).ToString();
                
                TryCallJs(string.Format("LoadChapter(\"{0}\", \"{1}\", \"{2}\")", sb, (style ?? string.Empty), (cl ?? string.Empty)), false);
                
                // Webview memory leak clean up
                RunOnUiThread(() => {
                    if(Webview != null) {
                        Webview.ClearHistory();

                        // WebView.FreeMemory is deprecated from API 19, so it is called only on
                        // older devices.
                        if((int)Build.VERSION.SdkInt < 19)
                            Webview.FreeMemory();
                    }
                });
            }
            catch { }
        }

        private void JsReportVisibleRange(string token)
        {
            try {
                // Uses the full JsStringEscape, unlike chapter content, because the token may hold
                // quotes or line terminators.
                TryCallJs("reportVisibleRange(\"" + JsStringEscape(token) + "\")", true);
            }
            catch {
            }
        }

        private void JsNextPage()
        {
            // Page turns are ignored while the search bar is showing or text selection is active,
            // because those modes own the navigation gestures.
            if((_searchState != null && _searchState.IsSearchBarVisible) || _inSelectionMode)
                return;

            try {
                TryCallJs("nextPage()", true);
                FullRefresh(false);
            }
            catch {
            }
        }

        private void JsPrevPage()
        {
            if((_searchState != null && _searchState.IsSearchBarVisible) || _inSelectionMode)
                return;
            try {
                TryCallJs("prevPage()", true);
                FullRefresh(false);
            }
            catch {
            }
        }

        /// <summary>
        /// The argument must be a boxed int. Null is logged and skipped, while the cast happens
        /// outside the try, so any other type throws to the caller.
        /// </summary>
        private void JsGoToPosition(object o)
        {
            if(o == null)
            {
                Log.Error("JsGoToPosition position is null");
                return;
            }
            var pos = (int)o;
            try {
                TryCallJs(string.Format("GoToPosition({0})", pos), false);
                FullRefresh(false);
            }
            catch {
            }
        }

        /// <summary>
        /// The second GoToPosition argument is an offset passed straight through to the script.
        /// </summary>
        private void JsGoToPositionWithFpOffset(int pos, int off)
        {
            try 
            {
                TryCallJs(string.Format("GoToPosition({0}, {1})", pos, off), false);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Used as the chapter-loaded callback for search navigation. It moves to the position with
        /// offset 1, then highlights as many words as the current match phrase has, starting at
        /// that position. The phrase's first word is passed as a hint.
        /// </summary>
        private void JsGotoPosAndHighLight(object pos)
        {
            JsGoToPositionWithFpOffset((int)pos, 1);
            var match = GetCurrentSearchMatch();
            if(match == null)
                return;
            var phraseWords = match.GetPhraseWordCount();
            JsHightlight((int)pos, phraseWords, match.GetFirstWord());
        }

        private void JsHightlight(int pos, int count, string wordHint)
        {
            try {
                TryCallJs(string.Format("HighlightWord({0}, {1}, \"{2}\")", pos, count, JsStringEscape(wordHint)), false);
            }
            catch {
            }
        }

        private void JsClearHightlight(object o)
        {
            try {
                TryCallJs("ClearHighlight()", false);
            }
            catch {
            }
        }

        private void JsGoToChapterEnd(object o)
        {
            try {
                TryCallJs("GoToEnd()", false);
            }
            catch {
            }
        }

        private void JsSetFontSize(int size)
        {
            try {
                TryCallJs(string.Format("SetFontSize({0})", size), false);
            }
            catch {
            }
        }

        private void JsSetFontBold(bool bold)
        {
            try {
                TryCallJs(string.Format("SetFontBold({0})", bold.ToString().ToLower()), false);
            }
            catch {
            }
        }

        /// <summary>
        /// The name is mapped to a CSS font family through the HTML processor. An empty family is
        /// accepted only for the default font, and any other font with no family is logged and not
        /// sent.
        /// </summary>
        private void JsSetFontFace(string name)
        {
            try {
                var hp = _controler.HtmlProcessor;
                if(hp == null)
                    return;
                var family = hp.GetFontFamily(name);
                if(name != Font.DefaultFontName && string.IsNullOrEmpty(family)) {
                    LogEpubEvent(string.Format("failed to get font family for font {0}", name));
                    return;
                }
                TryCallJs(string.Format("SetFontFace(\"{0}\")", JsStringEscape(family)), false);
            }
            catch {
            }
        }

        private void JsSetNightMode(bool night)
        {
            try {
                // Sends "true" or "false" as a quoted string, not a JavaScript boolean.
                TryCallJs(string.Format("SetNightMode(\"{0}\")", night ? "true" : "false"), false);
            }
            catch {
            }
        }

        private void JsUpdateScreenSize(bool reinit)
        {
            try {
                var width = _controler.HtmlProcessor.EffectiveContentWidth;
                var height = _controler.HtmlProcessor.EffectiveContentHeight;
                // Sizes come from the HTML processor's effective content area, and height is
                // passed before width.
                TryCallJs(string.Format("updateScreenSize({0}, {1}, \"{2}\")", height.ToString(), width.ToString(), reinit ? "true" : "false"), false);
            }
            catch {
            }
        }

        private void JsGoToAnchor(object anchor)
        {
            try 
            {
                TryCallJs(string.Format("GoToAnchor(\"{0}\")", JsStringEscape((string)anchor)), false);
            } catch 
            {
            }
        }

        /// <summary>
        /// Marks the page count for recomputation before sending. The arguments become a
        /// comma-separated list of quoted strings: ("a", "b") produces UpdateSettings("a", "b")
        /// after the trailing ", " is trimmed. With no arguments, the Remove call throws, the empty
        /// catch absorbs it, and nothing is sent.
        /// </summary>
        private void JsUpdateSettings(params string[] args)
        {
            _refreshPageCount = true;

            try {
                var sb = new System.Text.StringBuilder();
                foreach(var arg in args)
                {
                    sb.AppendFormat("\"{0}\", ", JsStringEscape(arg));
                }
                sb.Remove(sb.Length - 2, 2);
                TryCallJs(string.Format("UpdateSettings({0})", sb), false);
            }
            catch {
            }
        }

        /// <summary>
        /// Expects an object array of {path as string, size as int}. The casts run outside the try,
        /// so a differently shaped argument throws to the caller.
        /// </summary>
        private void JsLoadImage(object o)
        {
            var coupling = (object[])o;
            var path = (string)coupling[0];
            var size = (int)coupling[1];

            LogEpubEvent("JsLoadImage");
            try {
                TryCallJs(string.Format("SetImageSource(\"{0}\", {1})", JsStringEscape(path), size.ToString()), false);
                
                // Webview memory leak clean up
                RunOnUiThread(() => {
                    if(Webview != null) {
                        Webview.ClearHistory();

                        if((int)Build.VERSION.SdkInt < 19)
                            Webview.FreeMemory();
                    }
                });
            }
            catch {
            }
        }

        /// <summary>
        /// Null or empty input gives an empty string. Backslashes, both quote kinds, CR and LF are
        /// escaped, and so are U+2028 and U+2029, which act as line terminators inside older
        /// JavaScript string literals. For example, a"b becomes a\"b.
        /// </summary>
        private static string JsStringEscape(string value)
        {
            if(string.IsNullOrEmpty(value))
                return string.Empty;
            var sb = new System.Text.StringBuilder(value.Length);
            foreach(char c in value) {
                switch(c) {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// When the client is ready, the command is logged, cut to 100 characters plus "...", and
        /// posted to the UI thread as a javascript: URL. A disposing activity skips the call at run
        /// time, not when it is posted. Before the client is ready, the command is added to
        /// _jsCmdQueue instead.
        /// </summary>
        private void TryCallJs(string command, bool canCancelIfNoWaitCtx = false)
        {
            if(_webViewClient != null && _webViewClient.IsReady)
            {
                LogDebugEpubEvent(command.Length > 100 ? command.Substring(0, 100) + "..." : command);
                RunOnUiThread(() =>
                {
                    if (!_disposing)
                    {
                        Webview?.LoadUrl("javascript:" + command);
                    }
                });
            }
            else
            {
                _jsCmdQueue.Enqueue(command);
            }
        }

        private void LogEpubEvent(string line)
        {
            Log.Warning(this, line);
            AddToActionsLog(line);
        }

        private void LogDebugEpubEvent(string line)
        {
            Log.Verbose(this, line);
            AddToActionsLog(line);
        }

        /// <summary>
        /// Entries with parameters are formatted with string.Format; a line without parameters is
        /// stored as it is. Only the newest MAX_ACTIONS entries are kept; older ones are dropped
        /// from the front.
        /// </summary>
        private void AddToActionsLog(string line, params object[] lineParams)
        {
            lock(_actionLog)
            {
                // A line given with no parameters is stored verbatim, so braces in logged
                // JavaScript commands never reach string.Format and cannot raise a
                // FormatException.
                _actionLog.Add(lineParams == null || lineParams.Length == 0 ? line : string.Format(line, lineParams));
                while(_actionLog.Count > MAX_ACTIONS)
                {
                    _actionLog.RemoveAt(0);
                }
            }
        }

        #endregion

        #region Search stuff (ballbreaking)

        /// <summary>
        /// These view properties call FindViewById on every access instead of caching the result.
        /// </summary>
        private ImageButton SearchBarBackButton {
            get {
                return FindViewById<ImageButton>(Resource.Id.ReaderSearchBarBackButton);
            }
        }

        private ImageButton SearchBarPrevButton {
            get {
                return FindViewById<ImageButton>(Resource.Id.ReaderSearchBarPrevButton);
            }
        }

        private ImageButton SearchBarFwdButton {
            get {
                return FindViewById<ImageButton>(Resource.Id.ReaderSearchBarFwdButton);
            }
        }

        private Ralmetra.Helpers.CustomTextView SearchBarPhrase {
            get {
                return FindViewById<Ralmetra.Helpers.CustomTextView>(Resource.Id.ReaderSearchBarPhrase);
            }
        }

        private ViewGroup SearchBarContainer {
            get {
                return FindViewById<ViewGroup>(Resource.Id.ReaderSearchBarContainer);
            }
        }

        /// <summary>
        /// Runs once per activity thanks to _searchInitialized, so the finder event and button
        /// handlers are never attached twice. A null match list is replaced with an empty one, so
        /// later Count checks cannot hit null.
        /// </summary>
        private void InitializeSearch()
        {
            if(_searchInitialized)
                return;
            _searchInitialized = true;
            _searchState.TextFinder.OnSearchEnd += EpubTextFinder_OnSearchEnd;
            if(_searchState.SearchMatches == null)
                _searchState.SearchMatches = new List<FoundMatch>();

            SearchBarBackButton.Click += SearchBarBackButton_Click;
            SearchBarPrevButton.Click += SearchBarPrevButton_Click;
            SearchBarFwdButton.Click += SearchBarFwdButton_Click;
        }

        private void SearchBarBackButton_Click(object sender, EventArgs e)
        {
            ExitSearchMode();
        }

        /// <summary>
        /// Inside the cached results, the handler simply moves to the next match. At the end of the
        /// list, once the whole book has been searched, only the buttons are refreshed. Otherwise
        /// the search is marked not ready, progress is shown without the loading panel, and
        /// TextFinder is asked for one more batch. EpubTextFinder_OnSearchEnd picks up the result.
        /// </summary>
        private void SearchBarFwdButton_Click(object sender, EventArgs e)
        {
            if(!_searchState.SearchReady)
                return;
            if(_searchState.CurrentSearchMatch < _searchState.SearchMatches.Count - 1) {
                _searchState.CurrentSearchMatch++;
                EnableSearchBarButtons();
                GoToCurrentSearchMatch();
                return;
            }
            if(_searchState.TextFinder.SearchedWholeBook)
            {
                EnableSearchBarButtons();
                return;
            }
            _searchState.SearchReady = false;
            ShowOpenProgress(StringResources.ReaderSearchInProgress, false);
            _searchState.TextFinder.Search(1);
        }

        /// <summary>
        /// Relies on EnableSearchBarButtons having disabled the Prev button at index 0.
        /// </summary>
        private void SearchBarPrevButton_Click(object sender, EventArgs e)
        {
            _searchState.CurrentSearchMatch--;
            EnableSearchBarButtons();
            GoToCurrentSearchMatch();
        }

        /// <summary>
        /// When the match lies in the chunk already shown in the current chapter, the handler
        /// highlights in place. Otherwise it loads that chapter and hands JsGotoPosAndHighLight the
        /// target as the loaded callback. The target is Offset + 1, so a match at offset 41 goes to
        /// position 42. Unlike GoToSearchMatch, a missing match also hides the progress overlay.
        /// </summary>
        private void GoToCurrentSearchMatch()
        {
            var match = GetCurrentSearchMatch();
            if(match == null) {
                HideProgress();
                return;
            }
            JsClearHightlight(true);
            var startLineOffset = 0;
            if(match.FoundIn.ZipPath == _currentChapter.OriginalChapter.ZipPath
               && _currentChapter.CurrentChunk == _currentChapter.GetChunkForPosition(match.Offset)) {
                JsGotoPosAndHighLight(match.Offset + startLineOffset + 1);
            } else {
                // Set before LoadChapter so the highlight callback runs after the chapter loads.
                _forceRunOnChapterLoaded = true;
                LoadChapter(match.FoundIn, JsGotoPosAndHighLight, match.Offset + startLineOffset + 1, match.Offset + startLineOffset + 1, null);
            }
        }

        /// <summary>
        /// Clears the highlight before the state is reset. The search state, including its matches,
        /// is cleared, so reopening search starts from scratch.
        /// </summary>
        private void ExitSearchMode()
        {
            JsClearHightlight(true);
            _searchState.IsSearchBarVisible = false;
            SearchBarContainer.ClearAlphaCompat();
            SearchBarContainer.Visibility = ViewStates.Gone;
            _searchState.Clear();
        }

        /// <summary>
        /// Returns null for a null or empty list, and for an index outside it. For example, index 3
        /// with three matches gives null.
        /// </summary>
        private FoundMatch GetCurrentSearchMatch()
        {
            if(_searchState.SearchMatches == null || _searchState.SearchMatches.Count == 0)
                return null;
            if(_searchState.CurrentSearchMatch < 0 || _searchState.CurrentSearchMatch >= _searchState.SearchMatches.Count)
                return null;
            return _searchState.SearchMatches[_searchState.CurrentSearchMatch];
        }

        private void GoToSearchMatch()
        {
            var match = GetCurrentSearchMatch();
            if(match == null)
                return;
            JsClearHightlight(true);

            var startLineOffset = 0;
            if(match.FoundIn.ZipPath == _currentChapter.OriginalChapter.ZipPath
               && _currentChapter.CurrentChunk == _currentChapter.GetChunkForPosition(match.Offset)) {
                JsGotoPosAndHighLight(match.Offset + startLineOffset + 1);
            } else {
                _forceRunOnChapterLoaded = true;
                LoadChapter(match.FoundIn, JsGotoPosAndHighLight, match.Offset + startLineOffset + 1, match.Offset + startLineOffset + 1, null);
            }
        }

        /// <summary>
        /// Prev is enabled past the first match. Fwd is enabled while cached matches remain or the
        /// book is not fully searched, so with three matches at index 2 it stays enabled until the
        /// search has covered the whole book.
        /// </summary>
        private void EnableSearchBarButtons()
        {
            RunOnUiThread(() =>
                              {
                                  SearchBarPrevButton.Enabled = _searchState.CurrentSearchMatch > 0;
                                  SearchBarFwdButton.Enabled = (_searchState.CurrentSearchMatch < _searchState.SearchMatches.Count - 1) || !_searchState.TextFinder.SearchedWholeBook ;
                              });
        }

        /// <summary>
        /// The order matters: the search fragment is removed and the read view shown before the bar
        /// appears. The visible flag is set before navigating, and this flag also blocks JsNextPage
        /// and JsPrevPage.
        /// </summary>
        private void ShowSearchBar()
        {
            RemoveSearchView();
            ShowReadView();
            HideBookMenu();
            SearchBarContainer.Visibility = ViewStates.Visible;
            SearchBarContainer.SetAlphaCompat(0.8f);
            _searchState.IsSearchBarVisible = true;
            SearchBarPhrase.Text = _searchState.TextFinder.CurrentSearchPhrase;
            EnableSearchBarButtons();
            GoToSearchMatch();
            SearchBarFwdButton.RequestFocus();
        }

        /// <summary>
        /// The argument is inverted into HasMoreSearchResults. With the bar showing, the handler
        /// hides progress and reruns the forward handler, which steps to a newly found match if the
        /// list grew while SearchReady is set.
        /// </summary>
        private void EpubTextFinder_OnSearchEnd(bool obj)
        {
            _searchState.HasMoreSearchResults = !obj;
            if(_searchState.IsSearchBarVisible) {
                HideProgress();
                EnableSearchBarButtons();
                SearchBarFwdButton_Click(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The fragment was added with AddToBackStack. The back stack is popped, and a removal is
        /// committed as well.
        /// </summary>
        private void RemoveSearchView()
        {
            if(SearchFragment != null) {
                SupportFragmentManager.PopBackStack();
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Remove(SearchFragment);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Hides the read view and resets the fragment when search is not showing, and shows the
        /// read view again when it is. The first call adds a new tagged fragment to the book menu
        /// container on the back stack. Later calls toggle it by attaching or detaching.
        /// </summary>
        private void ToggleSearchView()
        {
            if(_disposing)
                return;
            if(IsSearchVisible)
                ShowReadView();
            else {
                HideReadView();
                SearchFragment?.Reset();
            }
            var fragment = SearchFragment;
            var transaction = SupportFragmentManager.BeginTransaction();
            if(fragment == null) {
                fragment = new BookSearchFragment();
                transaction.Add(Resource.Id.ReaderBookMenuContainer, fragment, "BookSearchFragment");
                transaction.AddToBackStack(null);
                fragment.Reset();
            } else if(fragment.IsDetached) {
                transaction.Attach(fragment);
            } else {
                transaction.Detach(fragment);
            }
            transaction.Commit();
        }
        #endregion

        #region Add Bookmark stuff & Selection Menu

        /// <summary>
        /// Waits for the bookmark load to finish, then marks the button as allowed and drops the
        /// task. Clearing the task makes UpdateCurrentBookmarks stop deferring its lookups. The
        /// button becomes visible only if the activity is not disposing.
        /// </summary>
        private async void PrepareBookmarkManager(Task<int> loadTask)
        {
            await loadTask;
            _showBookmarkButton = true;
            _bookmarkManagerLoadTask = null;
            if(_disposing)
                return;
            RunOnUiThread(()=>AddBookmarkButton.Visibility = ViewStates.Visible);
        }

        /// <summary>
        /// The list is copied before it is cleared, so each deleted bookmark can still be removed
        /// from the Bookmarks user-item tab after the commit.
        /// </summary>
        private void DeleteBookmark()
        {
            if(_currentPageBookmarks == null)
                return;

            var rm_bookmarks = _currentPageBookmarks.ToList();
            _bookmarkManager.DeleteBookmarks(_currentPageBookmarks);
            _currentPageBookmarks.Clear();
            _bookmarkManager.Commit();
            foreach(var b in rm_bookmarks)
            {
                UserItem.remove( NotesTab.Bookmarks, b );
            }
            RunOnUiThread(()=>AddBookmarkButton.Selected = false);
            DialogService.ShowToast(StringResources.BookmarkRemoved, 2000);
        }

        private void AddBoomark()
        {
            // The spine index and in-chapter position are packed into one encoded start position.
            // The spine index is cast to short.
            var lastPos = VersionInfo.encodeLastPos( (short)_currentChapter.OriginalChapter.SpineIndex, (int)_currPositionInChapter );
            var item = UserItemFactory.CreateBookmark((VersionInfo)(object)_openedEpub.VersionInfo, Guid.NewGuid().ToString());
            item.TextStart = lastPos;
            // The name is derived from the chapter title and the current page number, and the
            // manager makes it unique among existing bookmarks.
            item.Name = _bookmarkManager.GetUniqueName(_currentChapter.OriginalChapter.Title, string.Empty, _currPageNumber);
            _bookmarkManager.AddBookmark(item);
            _bookmarkManager.Commit();
            UserItem.update( NotesTab.Bookmarks, item );
            _currentPageBookmarks?.Add(item);
            (ApplicationContext as RalmetraApplication).GASendEvent("Book", "SaveBookmark", _openedEpub.DocumentName, 0);
            RunOnUiThread(() => AddBookmarkButton.Selected = true);
            DialogService.ShowToast(StringResources.BookmarkAdded, 2000);
        }

        /// <summary>
        /// A position of -1 at either end means the visible range is unknown, so no bookmarks are
        /// kept for the page. While the manager is still loading, the lookup runs as a continuation
        /// on the current synchronization context and forces the button visible.
        /// </summary>
        private void UpdateCurrentBookmarks (CurrentPositionData data)
        {
            if (_bookmarkManager == null)
                return;

            if (data.LastVisiblePositionInFile == -1 || data.PositionInFile == -1)
            {
                _currentPageBookmarks = null;
            }
            else
            {
                if (_bookmarkManagerLoadTask != null)
                {
                    _bookmarkManagerLoadTask.ContinueWith(i => FindCurrentPageBookmarks(data, true), TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    FindCurrentPageBookmarks(data);
                }
            }
        }

        /// <summary>
        /// Finds bookmarks whose positions fall between the first and last visible positions of the
        /// current spine chapter. The button is shown selected when any exist. Lookup failures go
        /// to the action log instead of propagating.
        /// </summary>
        private void FindCurrentPageBookmarks(CurrentPositionData data, bool bookmarkBtnVisible = false)
        {
            if (_disposing)
                return;
            var spos = new VersionInfo.EpubPosition() { chapterIndex = (short)_currentChapter.OriginalChapter.SpineIndex, position = data.PositionInFile };
            var epos = new VersionInfo.EpubPosition() { chapterIndex = (short)_currentChapter.OriginalChapter.SpineIndex, position = data.LastVisiblePositionInFile };
            try
            {
                _currentPageBookmarks = _bookmarkManager.GetBookmarks(spos, epos);
                SetBookmarkButtonVisible(_showBookmarkButton || bookmarkBtnVisible, _currentPageBookmarks == null || _currentPageBookmarks.Count == 0);
            }
            catch (Exception e)
            {
                AddToActionsLog("FindCurrentPageBookmarks: {0}\n{1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Passing null for canAddBookmark leaves the button's selected state untouched. Otherwise
        /// the button is selected when a bookmark cannot be added, meaning the page already has
        /// one.
        /// </summary>
        public void SetBookmarkButtonVisible(bool visible, bool? canAddBookmark = null)
        {
            AddBookmarkButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            if (canAddBookmark != null)
            {
                AddBookmarkButton.Selected = !canAddBookmark.Value;
            }
        }
        #endregion

        #region Activity HOOKS

        /// <summary>
        /// Reloads the bookmarks and prunes the current page list of any that disappeared. If {A,
        /// B} reload as {A}, B is dropped from the page list and the button state is recomputed.
        /// The button is refreshed only when something was actually removed.
        /// </summary>
        private void UpdateBookmarkManager()
        {
            if (_bookmarkManager == null || _bookmarkManager.Bookmarks == null)
                return;
            var bookmarks = _bookmarkManager.Bookmarks.Select(x => x.Guid).ToList();
            _bookmarkManager.LoadItems();
            var removedItemGuids = bookmarks.Except(_bookmarkManager.Bookmarks.Select(x => x.Guid).ToList()).ToList();
            var updated = false;
            if (_currentPageBookmarks != null)
            {
                updated = _currentPageBookmarks.RemoveAll(x => removedItemGuids.Contains(x.Guid)) > 0;
            }
            if (updated)
            {
                SetBookmarkButtonVisible(_showBookmarkButton, _currentPageBookmarks.Count == 0);
            }
        }

        #endregion

        #region BookSearchFragment hooks

        public WP7SearchState GetSearchState()
        {
            return _searchState;
        }

        /// <summary>
        /// A cancelled search returns straight to reading. A completed one shows the search bar,
        /// which moves to the current match.
        /// </summary>
        public void HideSearchFragment(bool cancelled)
        {
            if( cancelled )
            {
                RemoveSearchView();
                ShowReadView();
            } else
            {
                ShowSearchBar();
            }
        }

        #endregion

        #region ImageZoomFragment hooks

        public Bitmap GetZoomedImage()
        {
            return _zoomedImage;
        }

        #endregion

        #region FontFaceFragment hooks

        /// <summary>
        /// The version info is cast through object, so the conversion is checked at run time and
        /// throws if the object is not a VersionInfo.
        /// </summary>
        public override VersionInfo GetVersionInfo()
        {
            return (VersionInfo)(object)_openedEpub.VersionInfo;
        }

        #endregion
    }
}
