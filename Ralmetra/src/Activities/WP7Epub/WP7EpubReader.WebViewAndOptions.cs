/*
 * Runs the e-book reader's web view and its option handling. SetupWebview and DestroyWebview wire
 * and unwire the WebView's tap, key, gesture and resize events, which turn into page turns, font
 * scaling, menu toggling or a full reopen of the book. Table-of-contents building, cover lookup
 * and image zoom feed the reader's fragments. Font, margin, night-mode and other settings update
 * the HTML processor config and are pushed to the page through the Js* calls. Back-stack, seek-bar
 * and TOC navigation mostly end in LoadChapter with JsGoToPosition as the after-load action.
 * Shared fields such as _runOnChapterLoaded, _onChapterLoadedArg, _currPositionInChapter and
 * _jsCmdQueue carry state between these handlers and the chapter-load code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;
using Ralmetra.Activities;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.ViewModel;
using Ralmetra.WindowsPhone.Main.Epub;
using Math = System.Math;

namespace Ralmetra.Activities.WP7Epub
{
    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener,
        BookImageZoomFragment.IBookImageZoomFragmentListener
    {
        #region BackStack
        /// <summary>
        /// Treats _goBackStack as a LIFO: the last entry is the newest encoded position, so it is
        /// decoded, removed, and its spine index and in-chapter position are reloaded. An empty
        /// stack makes the click a no-op, and the button is disabled once the last entry is popped.
        /// </summary>
        private void GoBackButton_Click(object sender, EventArgs e)
        {
            if (_goBackStack.Count == 0)
                return;

            RalmetraApplication.GASendEvent("Book", "GoBack", string.Empty);

            var pos = VersionInfo.decodePosition(_goBackStack[_goBackStack.Count - 1]);
            _goBackStack.RemoveAt(_goBackStack.Count - 1);
            GoBackButton.Enabled = _goBackStack.Count > 0;

            var chapter = _epub.GetChapterForSpineIdx((int) pos.chapterIndex);

            // Both flags are raised before LoadChapter is called, so they are already set while
            // the chapter loads; _ignoreBackStack marks this jump as coming from the back stack
            // itself.
            _ignoreBackStack = true;
            _loadingChapter = true;
            LoadChapter(chapter, JsGoToPosition, pos.position, pos.position);
        }
        #endregion

        #region webview
        /// <summary>
        /// JavaScript must be on, because every Js* call and the JS interface below depend on it.
        /// Built-in zoom is off; pinch gestures arrive instead as OnScaledUp/OnScaledDown and
        /// change the font size.
        /// </summary>
        private void SetupWebview()
        {
            Webview.Settings.JavaScriptEnabled = true;
            Webview.Settings.CacheMode = CacheModes.NoCache;
            Webview.Settings.SetSupportZoom(false);

            Webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            Webview.Settings.LightTouchEnabled = false;
            
            // Overview mode and wide viewport are only turned on from API level 19 upward.
            if ((int)Build.VERSION.SdkInt >= 19) //KITKAT
            {
                Webview.Settings.LoadWithOverviewMode = true;
                Webview.Settings.UseWideViewPort = true;
            }

            // An initial scale of 100 means 100 percent, so the page is neither zoomed in nor
            // zoomed out.
            Webview.SetInitialScale(100);
            Webview.EnableSoftwareLayer();
            // The client receives the JS interface object together with its name and a prefix
            // string. Its PageFinished event is what flushes the queued JS commands.
            _webViewClient = new CustomWebViewClient(_jsInterface, "RalmetraJSInterface", "_gbjsFix:");
            _webViewClient.PageFinished += WebViewClient_PageFinished;
            Webview.SetWebViewClient(_webViewClient);
            Webview.FastPageFlipEnabled = true;
            Webview.SetupGestureListeners(this);

            // Touch devices get tap handling. Non-touch devices leave the view unfocusable both
            // ways instead.
            if (DeviceHardwareUtils.IsTouchScreen)
            {
                Webview.OnTap += Webview_OnTap;
            }
            else
            {
                Webview.Focusable = false;
                Webview.FocusableInTouchMode = false;
            }
            // This device condition matches the one in DestroyWebview, so the key handler is
            // unsubscribed under the same condition it was subscribed.
            if ((DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore) || DeviceHardwareUtils.IsAfterglow2)
            {
                Webview.InkBookPreImeKeyEvent += Webview_InkBookPreImeKeyEvent;
            }
            Webview.OnNextPage += Webview_OnNextPage;
            Webview.OnPrevPage += Webview_OnPrevPage;
            Webview.OnNewSize += Webview_OnNewSize;
            Webview.OnScaledDown += Webview_OnScaledDown;
            Webview.OnScaledUp += Webview_OnScaledUp;
        }

        /// <summary>
        /// Acts only on key-down, so a key's release does not turn a second page. PageUp goes back
        /// unless OneHandPageChange is set, in which case it also goes forward. PageDown always
        /// goes forward. Every other key is ignored.
        /// </summary>
        private void Webview_InkBookPreImeKeyEvent(object sender, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down)
            {
                switch (e.KeyCode)
                {
                    case Keycode.PageUp:
                        if (Config.Instance.ViewerSettings.OneHandPageChange)
                            JsNextPage();
                        else
                            JsPrevPage();
                        break;
                    case Keycode.PageDown:
                        JsNextPage();
                        break;
                }
            }
        }

        /// <summary>
        /// Drains every command queued while the page was loading, in FIFO order, before refreshing
        /// the position display. Refreshing first would report a position from before those
        /// commands ran.
        /// </summary>
        private void WebViewClient_PageFinished(object sender, EventArgs e)
        {
            while (_jsCmdQueue.Count > 0)
            {
                TryCallJs(_jsCmdQueue.Dequeue(), false);
            }
            UpdatePositionInfo(true);
        }

        /// <summary>
        /// Day mode chooses the manila drawable and any other mode the black one. The drawable
        /// actually installed wraps a bitmap as wide as the display and one pixel high, clamped
        /// horizontally and repeated vertically.
        /// </summary>
        private void UpdateWebViewBackground()
        {
            var bg = Config.Instance.ViewerSettings.Mode == ViewerMode.Day
                ? Resource.Drawable.leor_bgtype_manila_full_tail
                : Resource.Drawable.leor_bgtype_black_full_tail;
            var bgBitmap = ContextCompat.GetDrawable(this, bg);
            var bitmap = Bitmap.CreateBitmap(WindowManager.DefaultDisplay.Width, 1, Bitmap.Config.Argb8888);

            var bgDrawable = new BitmapDrawable(bitmap);
            bgDrawable.TileModeX = Shader.TileMode.Clamp;
            bgDrawable.TileModeY = Shader.TileMode.Repeat;

            RunOnUiThread(
                () =>
                {
                    // Black with alpha 0 below API 11 and alpha 1 from API 11 upward, set on the
                    // UI thread before the drawable.
                    Webview.SetBackgroundColor(Color.Argb((int) Build.VERSION.SdkInt < 11 ? 0 : 1, 0, 0, 0));
                    // JellyBean and later use the Background property; older versions go through
                    // SetBackgroundDrawable.
                    if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.JellyBean)
                        Webview.Background = bgDrawable;
                    else
                        Webview.SetBackgroundDrawable(bgDrawable);
                });
        }

        /// <summary>
        /// Undoes SetupWebview: clears the container, unsubscribes each handler it added, destroys
        /// the view and nulls the field. A second call finds _webView null and skips that part.
        /// </summary>
        private void DestroyWebview()
        {
            if (WebViewContainer != null)
                WebViewContainer.RemoveAllViews();
            if (_webView != null)
            {
                if ((DeviceHardwareUtils.IsInkBook && !DeviceHardwareUtils.IsInkBookExplore) ||
                    DeviceHardwareUtils.IsAfterglow2)
                {
                    Webview.InkBookPreImeKeyEvent -= Webview_InkBookPreImeKeyEvent;
                }

                _webView.OnTap -= Webview_OnTap;
                _webView.OnNextPage -= Webview_OnNextPage;
                _webView.OnPrevPage -= Webview_OnPrevPage;
                _webView.OnNewSize -= Webview_OnNewSize;
                _webView.OnScaledDown -= Webview_OnScaledDown;
                _webView.OnScaledUp -= Webview_OnScaledUp;
                _webView.Destroy();
                _webView = null;
            }
        }

        /// <summary>
        /// Repeated callbacks with an unchanged size return at once. A real change records the new
        /// size, sets _webviewSizeChanged, stores the view's screen Y (index 1 of
        /// GetLocationOnScreen) in _webViewTop, and reopens the book through OpenEpub.
        /// </summary>
        private void Webview_OnNewSize(int w, int h)
        {
            if (_browserHeight == h && _browserWidth == w)
                return;

            _browserHeight = h;
            _browserWidth = w;
            _webviewSizeChanged = true;
            var locationOnScreen = new int[2];
            Webview.GetLocationOnScreen(locationOnScreen);
            _webViewTop = locationOnScreen[1];

            OpenEpub();
        }

        /// <summary>
        /// Steps the font up by FONT_STEP and clamps it to MAX_FONT_SIZE. For example, size 20 with
        /// step 4 and max 22 gives 24, which is clamped to 22. At exactly the max it returns
        /// without calling ChangeFontSize, so no reload is triggered.
        /// </summary>
        private void Webview_OnScaledUp()
        {
            if (Config.Instance.GuiSettings.FontSize == Config.Instance.GuiSettings.MAX_FONT_SIZE)
                return;
            Config.Instance.GuiSettings.FontSize += Config.Instance.GuiSettings.FONT_STEP;
            if (Config.Instance.GuiSettings.FontSize > Config.Instance.GuiSettings.MAX_FONT_SIZE)
                Config.Instance.GuiSettings.FontSize = Config.Instance.GuiSettings.MAX_FONT_SIZE;

            ChangeFontSize();
        }

        /// <summary>
        /// Mirror of the scale-up case. For example, 12 minus a step of 4 is 8, which is clamped up
        /// to a minimum of 10; at the minimum nothing is reloaded.
        /// </summary>
        private void Webview_OnScaledDown()
        {
            if (Config.Instance.GuiSettings.FontSize == Config.Instance.GuiSettings.MIN_FONT_SIZE)
                return;
            Config.Instance.GuiSettings.FontSize -= Config.Instance.GuiSettings.FONT_STEP;
            if (Config.Instance.GuiSettings.FontSize < Config.Instance.GuiSettings.MIN_FONT_SIZE)
                Config.Instance.GuiSettings.FontSize = Config.Instance.GuiSettings.MIN_FONT_SIZE;

            ChangeFontSize();
        }

        /// <summary>
        /// Backward turns are dropped while _processingLink is set.
        /// </summary>
        private void Webview_OnPrevPage()
        {
            if (!_processingLink)
                JsPrevPage();
        }

        private void Webview_OnNextPage()
        {
            // Page turns are ignored while a link is being processed. In one-hand mode too this
            // forward gesture turns forward, matching the key handling above.
            if (!_processingLink)
                JsNextPage();
        }

        /// <summary>
        /// A tap with a popup showing only dismisses the popup. Only without a popup may it toggle
        /// the book menu, and then only if CanToggleBookMenu allows it. The current _menuVisible
        /// value is passed in.
        /// </summary>
        private void Webview_OnTap()
        {
            if (PopupIsShowing)
            {
                Popup.Dismiss();
                return;
            }
            if (CanToggleBookMenu())
                ToggleBookMenu(_menuVisible);
        }
        #endregion webview

        #region Import
        protected override ContentType ImportType => ContentType.Epub;

        /// <summary>
        /// A cancelled import still goes on to load the book.
        /// </summary>
        protected override void OnImportCancelled()
        {
            LoadEpub();
        }

        /// <summary>
        /// The imported version's display name and id are written into the activity's intent extras
        /// "name" and "open_doc_id", and external is cleared, all before LoadEpub runs.
        /// </summary>
        protected override void OnItemImported(VersionInfo version)
        {
            Intent.PutExtra("name", Issue.getDisplayName(version));
            Intent.PutExtra("open_doc_id", version.Id);
            external = false;
            LoadEpub();
        }
        #endregion

        /// <summary>
        /// Only acts when the seek bar becomes visible. Progress is turned into a percentage, e.g.
        /// Progress 250 of Max 1000 gives 25.0, and the current chapter's title is preferred.
        /// </summary>
        protected override void OnSeekProgressVisibilityChanged(bool visible)
        {
            if (visible)
            {
                var p = 100d * SeekProgress.Progress / SeekProgress.Max;
                UpdateChapterStatus(SeekProgress, p, true);
            }
        }

        #region table of contents        
        /// <summary>
        /// The read view's visibility is set from the TOC state before the base class toggles it,
        /// so a visible TOC brings the read view back and a hidden one hides it.
        /// </summary>
        protected override void ToggleTocView()
        {
            if (IsTocFragmentVisible)
                ShowReadView();
            else
                HideReadView();

            base.ToggleTocView();
            RalmetraApplication.GASendEvent("Book", "OpenTOC", string.Empty);
           
            FullRefresh(true);
        }

        /// <summary>
        /// When the target lies in the same zip entry as the current chapter and
        /// GoToAnchorInSameChunk succeeds, no reload happens. Otherwise the post-load action and
        /// chunk index are computed and the chapter is loaded with the anchor.
        /// </summary>
        public override void GoToChapter(TableOfContentsItem it)
        {
            base.GoToChapter(it);
            var wp7Toc = (WP7TocItem)it;

            var target = wp7Toc.Target;
            if (target.ZipPath == _currentChapter.OriginalChapter.ZipPath &&
                GoToAnchorInSameChunk(target.Anchor))
            {
                return;
            }

            int chunkIdx;
            var postLoadAction = GetAfterChapterLoadAction(target, target.Anchor, out chunkIdx);
            LoadChapter(target, postLoadAction, target.Anchor, chunkIdx, target.Anchor);
        }

        /// <summary>
        /// A cached list is returned after its read flags are refreshed. Otherwise the flat _toc
        /// array is walked so that each top-level entry consumes itself plus all of its
        /// descendants. For example, [A, A1, A2, B], where A has two childless children:
        /// CreateItem(A) reports 2, plus 1 is 3, so idx jumps from 0 to 3. B reports 0, so idx
        /// becomes 4 and the loop ends. The loop relies on descendants directly following their
        /// parent in _toc.
        /// </summary>
        public override List<TableOfContentsItem> GetToc()
        {
            if (_tocItems != null)
            {
                UpdateTocItemsIsReadStatus();
                return _tocItems;
            }

            // A null or empty _toc yields an empty list, which is not stored in _tocItems, so the
            // next call checks again.
            var result = new List<TableOfContentsItem>();
            if (_toc == null || _toc.Length == 0)
                return result;

            var idx = 0;
            while (idx < _toc.Length)
            {
                var chapter = _toc[idx];
                int count;
                var item = CreateItem(chapter, out count);
                count++;
                idx += count;

                result.Add(item);
            }

            _tocItems = result;
            UpdateTocItemsIsReadStatus();
            return result;
        }

        /// <summary>
        /// Copies IsRead from each target onto its item for top-level items and their direct
        /// sub-items only; deeper levels are not refreshed here.
        /// </summary>
        private void UpdateTocItemsIsReadStatus()
        {
            foreach (var tableOfContentsItem in _tocItems)
            {
                tableOfContentsItem.IsReadChapter = tableOfContentsItem.Target.IsRead;
                foreach (var subItem in tableOfContentsItem.SubItems)
                {
                    subItem.IsReadChapter = subItem.Target.IsRead;
                }
            }
        }

        /// <summary>
        /// Builds the item tree recursively. subCount returns the total descendant count: the
        /// direct ChildCount plus each child's own count. For example, A with children A1 (one
        /// child) and A2 (none) gives 2 + 1 + 0 = 3.
        /// </summary>
        private TableOfContentsItem CreateItem(Chapter item, out int subCount)
        {
            subCount = 0;
            var result = new WP7TocItem
            {
                Title = item.Title,
                Id = item.SpineItem.Id,
                Href = item.SpineItem.Href,
                Src = item.ZipPath,
                Target = item,
                IsReadChapter = false,
                SubItems = new List<TableOfContentsItem>()
            };
            if (item.ChildCount > 0)
            {
                subCount += item.ChildCount;
                result.SubItems = new List<TableOfContentsItem>();

                var childs = item.GetChildren();
                foreach (var child in childs)
                {
                    int count;
                    result.SubItems.Add(CreateItem(child, out count));
                    subCount += count;
                }
            }
            return result;
        }

        /// <summary>
        /// Order: the cached bitmap first, then null when no controller or container exists, then
        /// the container's cover image, and finally miniature.jpg on disk when the container
        /// reports no cover.
        /// </summary>
        public override Bitmap GetCover()
        {
            if (_cachedCoverImage != null)
                return _cachedCoverImage;

            if (_controler == null || _controler.Container == null)
                return null;

            var cover = _controler.Container.CreateCoverRetriever().FindCover();
            if (cover == null)
                return LoadCoverFromDisc((VersionInfo)_openedEpub.VersionInfo);
            return LoadCoverFromEpub(cover.ArchivePath);
        }

        /// <summary>
        /// Returns null while disposing. Only a successful decode is cached, so a failed one is
        /// retried on the next GetCover call.
        /// </summary>
        private Bitmap LoadCoverFromEpub(string img)
        {
            if (_disposing)
                return null;

            var coverImg = OpenEpubImage(img);
            if (coverImg == null)
                return null;
            _cachedCoverImage = coverImg;

            return coverImg;
        }

        /// <summary>
        /// Reads &lt;DocumentFolder&gt;/&lt;FileName&gt;/miniature.jpg. A decode returning null
        /// falls through to null, and any exception is logged and also yields null. The stream is
        /// closed by the using block either way.
        /// </summary>
        private Bitmap LoadCoverFromDisc(VersionInfo vi)
        {
            if (_disposing)
                return null;

            try
            {
                using (var f = File.OpenRead(Path.Combine(Path.Combine(Config.Instance.DocumentFolder, vi.FileName),
                    "miniature.jpg")))
                {
                    var bmp = BitmapFactory.DecodeStream(f);
                    if (bmp != null)
                    {
                        _cachedCoverImage = bmp;
                        return bmp;
                    }
                }
            }
            catch (System.Exception e)
            {
                LogEpubEvent($"failed to load toc cover from disc: {e}");
            }

            return null;
        }

        /// <summary>
        /// The TOC fragment is detached only when visible, but the read view is shown in every
        /// case.
        /// </summary>
        public override void HideToc()
        {
            if (IsTocFragmentVisible)
            {
                SupportFragmentManager.BeginTransaction().Detach(TocFragment).Commit();
            }
            ShowReadView();
        }

        #endregion

        #region configurable options
        /// <summary>
        /// Sets both flags, updates the HTML processor's font (skipped without a controller or
        /// processor), shows progress and sends the new size to the page.
        /// </summary>
        protected override void ChangeFontSize()
        {
            _refreshPageCount = _updatingFont = true;
            var conf = Config.Instance.GuiSettings;

            _controler?.HtmlProcessor?.UpdateFont(ContentFontSize, conf.FontName, conf.FontBold);
            ShowOpenProgress(LoadingText, true);
            JsSetFontSize(ContentFontSize);
            // A pending after-load action is kept rather than overwritten. The position argument
            // is only replaced when the current position is non-zero, so at position 0 the earlier
            // argument stays.
            if (_runOnChapterLoaded == null)
                _runOnChapterLoaded = JsGoToPosition;
            if (_currPositionInChapter != 0)
                _onChapterLoadedArg = (int)_currPositionInChapter;
        }

        /// <summary>
        /// Same flow as a size change but sends the font face, with no position restore. This path
        /// dereferences _controler without a null check.
        /// </summary>
        protected override void ChangeFontFamily()
        {
            _refreshPageCount = _updatingFont = true;
            var conf = Config.Instance.GuiSettings;
            _controler.HtmlProcessor.UpdateFont(ContentFontSize, conf.FontName, conf.FontBold);
            ShowOpenProgress(LoadingText, true);
            JsSetFontFace(conf.FontName);
        }

        /// <summary>
        /// Same as the face change, but sends the bold flag instead.
        /// </summary>
        protected override void ChangeFontWeight()
        {
            _refreshPageCount = _updatingFont = true;
            var conf = Config.Instance.GuiSettings;
            _controler.HtmlProcessor.UpdateFont(ContentFontSize, conf.FontName, conf.FontBold);
            ShowOpenProgress(LoadingText, true);
            JsSetFontBold(conf.FontBold);
        }

        /// <summary>
        /// The top margin is density times TopMargin when adjusted, else 0. The side margin is
        /// density × (16 + ceil(DpToPixels(2)) + LeftMargin if adjusted). For example, density 2,
        /// DpToPixels giving 4 and LeftMargin 10 give 2 × (16 + 4 + 10) = 60.
        /// </summary>
        protected override void UpdateMargins()
        {
            _loadReady = true;
            var conf = Config.Instance.ViewerSettings;
            var scale = Resources.DisplayMetrics.Density;
            var top = (int) (scale*(conf.IsTopMarginAdjusted ? conf.TopMargin.Value : 0));
            var side = (int) (scale*(16 + (int) Math.Ceiling(ContextHelper.DpToPixels(this, 2)) + (conf.IsLeftMarginAdjusted ? conf.LeftMargin.Value : 0)));
            // Left and right receive the same width and top and bottom the same height, each pair
            // only when its setting is adjusted. Layout changes run on the UI thread.
            RunOnUiThread(() =>
            {
                if (conf.IsLeftMarginAdjusted)
                {
                    var layoutParams = MarginLeft.LayoutParameters;
                    layoutParams.Width = side;
                    MarginLeft.LayoutParameters = layoutParams;
                    layoutParams = MarginRight.LayoutParameters;
                    layoutParams.Width = side;
                    MarginRight.LayoutParameters = layoutParams;
                }
                if (conf.IsTopMarginAdjusted)
                {
                    var layoutParams = MarginTop.LayoutParameters;
                    layoutParams.Height = top;
                    MarginTop.LayoutParameters = layoutParams;
                    layoutParams = MarginBottom.LayoutParameters;
                    layoutParams.Height = top;
                    MarginBottom.LayoutParameters = layoutParams;
                }
            });
        }
        #endregion

        #region viewer modes
        /// <summary>
        /// Applies the stored mode to the text and backgrounds without pushing anything to the web
        /// view.
        /// </summary>
        private void SetupConfigurableOptions()
        {
            var conf = Config.Instance.ViewerSettings;
            NightMode(conf.Mode == ViewerMode.Night, false);
        }

        protected override bool ChangeViewerMode(ViewerMode newMode)
        {
            NightMode(newMode == ViewerMode.Night);
            return true;
        }

        /// <summary>
        /// The base class runs first. The label colours are then set on the UI thread, followed by
        /// the background update.
        /// </summary>
        protected override void NightMode(bool mode, bool updateWebview = true)
        {
            base.NightMode(mode, updateWebview);
            var textColor = mode ? nightTextColor : dayTextColor;
            RunOnUiThread(() =>
            {
                BookChapter.SetTextColor(textColor);
                BookPosPageNum.SetTextColor(textColor);
                BookPosInChapter.SetTextColor(textColor);
            });
            UpdateBackgrounds(mode);
        }

        /// <summary>
        /// Returns when there is no HTML processor. Night gives background "default" and foreground
        /// "white"; day gives background "black" and foreground "default". The page receives the
        /// flag, with inverseColor as the foreground argument and "default" as the background, only
        /// when updateWebview is true.
        /// </summary>
        private void UpdateWebViewNightMode(bool mode, bool updateWebview)
        {
            if (_controler == null || _controler.HtmlProcessor == null)
                return;
            _controler.HtmlProcessor.UpdateNightMode(mode);
            ShowOpenProgress(LoadingText, true);

            var nightMode = mode ? "true" : "false";
            var defColor = "default";
            var inverseColor = mode ? "white" : "black";
            _controler.HtmlProcessor.CurrentConfig.UseDefaultColors = false;
            _controler.HtmlProcessor.CurrentConfig.NightMode = mode;
            _controler.HtmlProcessor.CurrentConfig.NightModeBackground = mode ? defColor : inverseColor;
            _controler.HtmlProcessor.CurrentConfig.NightModeForeground = mode ? inverseColor : defColor;

            if (updateWebview)
            {
                JsUpdateSettings(string.Empty, string.Empty, string.Empty, string.Empty,
                    nightMode, string.Empty, string.Empty, inverseColor, defColor, string.Empty);
            }
        }

        /// <summary>
        /// The loading panel takes the day or night colour resource. LastLineFixer uses the
        /// full-tail drawable when the background gradient is enabled and the line-tail one
        /// otherwise.
        /// </summary>
        private void UpdateBackgrounds(bool mode)
        {
            var backColor = new Color(ResourcesCompat.GetColor(Resources,
                mode ? Resource.Color.viewer_bg_color_night : Resource.Color.viewer_bg_color, null));
            RunOnUiThread(() =>
            {
                LoadingPanel.SetBackgroundColor(backColor);
                if (Config.Instance.ViewerSettings.UseBackgroundGradient)
                    LastLineFixer.SetBackgroundResource(mode ? Resource.Drawable.leor_bgtype_black_full_tail : Resource.Drawable.leor_bgtype_manila_full_tail);
                else
                    LastLineFixer.SetBackgroundResource(mode ? Resource.Drawable.leor_bgtype_black_line_tail : Resource.Drawable.leor_bgtype_manila_line_tail);
            });
        }

        /// <summary>
        /// Applies changes returned from the settings screen. Each boolean extra names one changed
        /// setting, and only those settings are re-sent. It waits up to 10000 ms for
        /// _epubLoadedEvent and carries on even on timeout, because the WaitOne result is not
        /// checked.
        /// </summary>
        protected override bool AdjustSettings(Intent data)
        {
            try
            {
                AddToActionsLog("adjustSettings data==null? {0} reloadHtml={1}", data == null, reloadHtml);
                if (data == null)
                    return false;

                AddToActionsLog("adjustSettings waiting for epub load");
                _epubLoadedEvent.WaitOne(10000);

                ShowOpenProgress(LoadingText, true);
                if (data.GetBooleanExtra("settingsOrientation", false))
                {
                    adjustScreenOrientation();
                    AddToActionsLog("adjustScreenOrientation() executed");
                }
                if (data.GetBooleanExtra("settingsMargins", false))
                {
                    UpdateMargins();
                    AddToActionsLog("UpdateMargins() executed");
                }

                AddToActionsLog($"controler==null ? {_controler == null}");
                AddToActionsLog($"HtmlProcessor==null ? {_controler.HtmlProcessor == null}");
                AddToActionsLog($"CurrentConfig==null ? {_controler.HtmlProcessor.CurrentConfig == null}");
                // Works on a clone of the current config, sized to the current browser dimensions,
                // so the processor is reconfigured from a separate object.
                var newCfg = _controler.HtmlProcessor.CurrentConfig.Clone() as HtmlWrapperConfig;
                newCfg.PageWidth = _browserWidth;
                newCfg.PageHeight = _browserHeight;
                _controler.HtmlProcessor.Configure(newCfg);
                AddToActionsLog($"controler.HtmlProcessor.Configure executed");

                // The reload happens at most once per pending request, because reloadHtml is
                // cleared right after.
                if (reloadHtml)
                {
                    ReloadCurrentChapter();
                    AddToActionsLog("ReloadCurrentChapter executed");
                    reloadHtml = false;
                }

                var nightModeToggled = data.GetBooleanExtra("settingsNightMode", false);
                var nightModeSet = Config.Instance.ViewerSettings.Mode == ViewerMode.Night;
                AddToActionsLog("nightModeToggled={0} nightModeSet={1}", nightModeToggled, nightModeSet);
                // A gradient change without a night-mode toggle repaints the backgrounds and
                // reapplies the current mode without touching the web view.
                if (data.GetBooleanExtra("settingsUseBackgroundGradient", false) && !nightModeToggled)
                {
                    UpdateBackgrounds(nightModeSet);
                    AddToActionsLog("UpdateBackgrounds executed");
                    NightMode(nightModeSet, false);
                    AddToActionsLog("NightMode executed");
                }

                // An empty string means "unchanged" to the page. JsUpdateSettings is only called
                // when at least one of the checked strings is non-empty. nightMode is not in that
                // check, but a toggle also fills fgColor and bgColor.
                var tagsOff = string.Empty;
                var fontSize = string.Empty;
                var params1 = string.Empty;
                var params2 = string.Empty;
                var nightMode = string.Empty;
                var lineSpacing = string.Empty;
                var align = string.Empty;
                var fgColor = string.Empty;
                var bgColor = string.Empty;
                var file = string.Empty;

                // Uses the same colour mapping as UpdateWebViewNightMode and writes it into newCfg
                // as well.
                if (nightModeToggled)
                {
                    bgColor = "default";
                    fgColor = nightModeSet ? "white" : "black";
                    newCfg.NightModeBackground = nightModeSet ? bgColor : fgColor;
                    newCfg.NightModeForeground = nightModeSet ? fgColor : bgColor;
                    newCfg.UseDefaultColors = false;
                    newCfg.NightMode = nightModeSet;
                    AddToActionsLog("bg={0} fg={1}", newCfg.NightModeBackground, newCfg.NightModeForeground);
                    nightMode = nightModeSet ? "true" : "false";

                    UpdateBackgrounds(nightModeSet);
                    AddToActionsLog("UpdateBackgrounds executed");
                    NightMode(nightModeSet, false);
                    AddToActionsLog("NightMode executed");
                }
                // Disabled alignment becomes an empty config value and is sent as "clear". Any
                // other value is sent as its lower-cased enum name; for example, a value named
                // Justify becomes "justify".
                if (data.GetBooleanExtra("settingsAlign", false))
                {
                    var alignSetting = Config.Instance.ViewerSettings.Align;
                    AddToActionsLog("alignSetting={0}", alignSetting);
                    newCfg.Align = alignSetting != ViewerTextAlign.Disabled ? alignSetting.ToString().ToLower() : string.Empty;
                    AddToActionsLog("newCfg.Align={0}", newCfg.Align);
                    align = string.IsNullOrEmpty(newCfg.Align) ? "clear" : newCfg.Align;
                    AddToActionsLog("align={0}", align);
                }
                // Uses the same pending-action and position rules as ChangeFontSize, so the page
                // returns to the current position after re-layout.
                if (data.GetBooleanExtra("settingsFontSize", false))
                {
                    fontSize = ContentFontSize.ToString();
                    AddToActionsLog("fontSize={0}", fontSize);
                    if (_runOnChapterLoaded == null)
                        _runOnChapterLoaded = JsGoToPosition;
                    if (_currPositionInChapter != 0)
                        _onChapterLoadedArg = (int)_currPositionInChapter;
                }
                // Invariant culture keeps the decimal point, so 1.5 is sent as "1.5" and never
                // "1,5". A missing value is sent as "-1".
                if (data.GetBooleanExtra("settingsLineSpacing", false))
                {
                    lineSpacing = Config.Instance.ViewerSettings.LineSpacing.HasValue
                        ? Config.Instance.ViewerSettings.LineSpacing.Value.ToString(CultureInfo.InvariantCulture)
                        : "-1";
                    AddToActionsLog("spacing={0}", lineSpacing);
                }

                if (tagsOff.Length > 0 || fontSize.Length > 0 || params1.Length > 0 || params2.Length > 0 ||
                    lineSpacing.Length > 0 || align.Length > 0 || fgColor.Length > 0 || bgColor.Length > 0 ||
                    file.Length > 0)
                {
                    JsUpdateSettings(tagsOff, fontSize, params1, params2, nightMode, lineSpacing, align, fgColor, bgColor, file);
                }
                else
                    return false;
            }
            finally
            {
                // Progress is hidden on every exit path, including the early return and any
                // exception.
                HideProgress(asyncTask: null);
            }
            return false;
        }

        /// <summary>
        /// True when either brightness extra is set on the returned intent.
        /// </summary>
        private static bool ShouldBrightnessBeUpdated(Intent data)
        {
            return (data.GetBooleanExtra("settingsBrightness", false) ||
                    data.GetBooleanExtra("settingsUseSystemBrightness", false));
        }

        #endregion
        private string LoadingText => StringResources.LoadingInProgress;

        #region seeker

        /// <summary>
        /// Returns when no book is loaded or the activity is disposing. Otherwise the estimator
        /// maps the page to a chapter and an in-chapter position, which LoadChapter then opens.
        /// </summary>
        internal override void GoToPage(int page)
        {
            if (_epub == null)
                return;
            if (_disposing)
                return;
            var pos = _epub.Estimator.GetPositionForPage(page);
            var destChapter = _epub.Estimator.GetChapterForPage(page);
            LoadChapter(destChapter, JsGoToPosition, pos.position, pos.position);
        }

        /// <summary>
        /// Same as GoToPage but driven by percent. Unlike GoToPage, it also sets _loadingChapter
        /// before loading.
        /// </summary>
        private void GoToPercent(double percent)
        {
            if (_epub == null)
                return;
            if (_disposing)
                return;
            var pos = _epub.Estimator.GetPositionForPercent(percent);
            var destChapter = _epub.Estimator.GetChapterForPercent(percent);
            _loadingChapter = true;
            LoadChapter(destChapter, JsGoToPosition, pos.position, pos.position);
        }

        /// <summary>
        /// Progress is divided by 100 to get the percent, so progress 4250 becomes 42.5.
        /// </summary>
        protected override void OnSeekToPage(SeekBar seekBar)
        {
            GoToPercent(seekBar.Progress / 100d);
            RalmetraApplication.GASendEvent("Book", "SliderClick", string.Empty);
        }

        /// <summary>
        /// Percent is 100 × progress / Max, e.g. 300 of 1200 gives 25.0. Nothing is shown until a
        /// book and its estimator exist.
        /// </summary>
        public override void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            if (_epub == null || _epub.Estimator == null)
                return;

            var p = 100d * progress / seekBar.Max;

            UpdateChapterStatus(seekBar, p);
        }

        /// <summary>
        /// Runs on the UI thread. The percent is truncated, so 42.9 shows as "42%". The title comes
        /// from the current chapter when requested and available, otherwise from the estimator's
        /// chapter at that percent. The current chapter is also marked as read in the TOCs.
        /// </summary>
        private void UpdateChapterStatus(SeekBar seekBar, double p, bool useCurrentChapterTitle = false)
        {
            RunOnUiThread(() =>
            {
                BookProgress.Text = $"{(int)p}%";

                if (useCurrentChapterTitle && _currentChapter != null && _currentChapter.OriginalChapter != null)
                {
                    ChapterTitle.Text = _currentChapter.OriginalChapter.Title;
                }
                else if (_epub != null && _epub.Estimator != null)
                {
                    var chapter = _epub.Estimator.GetChapterForPercent(p);
                    ChapterTitle.Text = chapter.Title;
                }

                if (_currentChapter != null && _currentChapter.OriginalChapter != null)
                {
                    MarkChapterAsReadInTocs(_currentChapter.OriginalChapter);
                }
            });
        }

        protected override void setupSeekerTexts()
        {
        }

        #endregion

        #region titlebar

        protected override void UpdateTitleBar()
        {
        }

        #endregion titlebar

        /// <summary>
        /// Fetches the raw bytes for the archive path from the container and decodes them. Any
        /// exception is logged and turned into a null return.
        /// </summary>
        private Bitmap OpenEpubImage(string imgSrc)
        {
            try
            {
                var data = _controler.Container.GetContent(imgSrc);

                return BitmapFactory.DecodeByteArray(data, 0, data.Length);
            }
            catch (System.Exception e)
            {
                LogEpubEvent($"failed to open image src={imgSrc}: {e}");
            }

            return null;
        }

        #region read view helpers
        /// <summary>
        /// Any open popup is dismissed before the root view is hidden.
        /// </summary>
        private void HideReadView()
        {
            if (PopupIsShowing)
                Popup.Dismiss();

            RootView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The bookmark manager is refreshed each time the read view comes back.
        /// </summary>
        private void ShowReadView()
        {
            RootView.Visibility = ViewStates.Visible;
            UpdateBookmarkManager();
        }
        #endregion

        #region image zoom
        /// <summary>
        /// Stores the bitmap in _zoomedImage before the fragment transaction. The first call adds
        /// the fragment to the BookZoomFragment container and the back stack. Later calls re-attach
        /// a detached fragment, and an already visible one gets an empty commit.
        /// </summary>
        private void ShowImageInZoom(Bitmap bmp, bool topBarVisible = true)
        {
            _zoomedImage = bmp;
            var transaction = SupportFragmentManager.BeginTransaction();
            if (ImageZoomFragment == null)
            {
                var zoomFragment = new BookImageZoomFragment();
                transaction.Add(Resource.Id.BookZoomFragment, zoomFragment, "BookImageZoomFragment");
                transaction.AddToBackStack(null);
            }
            else if (!IsImageZoomVisible)
            {
                transaction.Attach(ImageZoomFragment);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Detaches the fragment only if visible, then shows the read view. The stored bitmap is
        /// disposed and cleared so a later zoom starts fresh.
        /// </summary>
        public void HideZoomedImage()
        {
            if (IsImageZoomVisible)
            {
                SupportFragmentManager.BeginTransaction().Detach(ImageZoomFragment).Commit();
            }

            ShowReadView();
            _zoomedImage?.Dispose();
            _zoomedImage = null;
        }
        #endregion
    }
}
