/*
 * Reconciles the local and remote reading positions of the open book through a choice dialog, and
 * saves position, progress and read state when the activity stops. It hands its objects to a
 * recreated activity, detaches handlers on destroy, maps hardware keys to menu, table-of-contents,
 * search and page actions, and starts loading the book. _remotePosition and
 * _showPositionChooseDialogSubscription are cleared together whenever a remote position is settled
 * or dropped. OnRetainCustomNonConfigurationInstance sets _willBeRecreated, which makes OnDestroy
 * stop before disposing the controller, images and parser it has passed on in WP7ReaderState.
 * Loading goes from LoadEpub, which resolves the book and title and sets _loadReady, to OpenEpub,
 * which runs only when _webviewSizeChanged is also set and then queues LoadEpubBackgroundWorker on
 * the thread pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Daltevan.DroidClassLibrary.Utils;
using Java.Interop;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Search;
using Ralmetra.Core.Epub.Utils;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Fragments;
using Ralmetra.Images;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Reader.Utils.Net;
using Ralmetra.Reader.Utils.Services.Db;
using Ralmetra.WindowsPhone.Main.Epub;
using Ralmetra.WindowsPhone.Main.IO;
using Android.App;
using Ralmetra.Activities.WP7;
using Ralmetra.Reader.Db.Config;
using Ralmetra.Android;
using Ralmetra.Reader.Db.Cache;

namespace Ralmetra.Activities.WP7Epub
{
    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener, BookImageZoomFragment.IBookImageZoomFragmentListener
    {
        /// <summary>
        /// Shows the local-or-remote chooser only when the positions differ by more than one
        /// estimated page, or lie in different chapters. It returns early with no remote position,
        /// while another dialog is shown, or when the page estimator is not a
        /// ConstBookLengthPageEstimator.
        /// </summary>
        private void ShowPositionChoose()
        {
            Log.Verbose(this, $"ShowPositionChoose _remotePosition={_remotePosition} DialogService.IsDialogShown={DialogService.IsDialogShown}");

            // restoreLater is true, so an open chooser is closed but _remotePosition and its
            // subscription are kept, and the dialog can be rebuilt below with current page
            // numbers.
            HidePositionChoose(restoreLater: true);

            // The as-cast gives null for any other estimator type, and the ?. gives null when
            // _epub is null; either way the check below returns without a dialog.
            var estimator = _epub?.Estimator as ConstBookLengthPageEstimator;
            if (!_remotePosition.HasValue || DialogService.IsDialogShown || estimator == null)
            {
                return;
            }

            // The local position is built from the current chapter's spine index and the offset
            // within that chapter, cast to the short and int fields of EpubPosition.
            var localPosDec = new EpubPosition() { chapterIndex = (short) (_currentChapter.OriginalChapter.SpineIndex), position = (int) (_currPositionInChapter) };
            var remotePosDec = VersionInfo.decodePosition(_remotePosition.Value);

            // Chapters are matched by spine index. An index not found in _toc leaves that chapter
            // null, so its page stays null.
            var localCh = _toc.FirstOrDefault(x => x.SpineIndex == localPosDec.chapterIndex);
            var remoteCh = _toc.FirstOrDefault(x => x.SpineIndex == remotePosDec.chapterIndex);

            int? localPage = null;
            int? remotePage = null;
            
            if(localCh != null)
                localPage = estimator.GetPageForPosition(localCh, localPosDec.position);

            if(remoteCh != null)
                remotePage = estimator.GetPageForPosition(remoteCh, remotePosDec.position);

            // Example: both positions in one chapter on pages 41 and 42 differ by 1, so the remote
            // position is dropped silently, while pages 41 and 43 open the dialog. Two null pages
            // are Equals and are also dropped. A page that is null on only one side falls through
            // to the dialog, and so does any pair of positions in different chapters.
            if (localPosDec.chapterIndex == remotePosDec.chapterIndex)
            {
                if (Equals(localPage, remotePage) || ( localPage.HasValue && remotePage.HasValue 
                    && Math.Abs(localPage.Value - remotePage.Value) <= 1))
                {
                    // Clearing both values means this remote position cannot trigger the chooser
                    // again.
                    _remotePosition = null; 
                    _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
                    return;
                }
            }

            // Both subscription holders are reset to Disposable.Empty before the dialog opens.
            // _remotePosition itself is kept for the selection handler below.
            _remotePositionStreamDisposable.Disposable = Disposable.Empty;
            _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
            // A chapter missing from the table of contents leaves its title and page text empty.
            DialogService.ShowPositionChooseDialog(StringResources.PositionChooseDialog_Content_Reader, new List<PositionChooseDialogItem>()
            {
                new PositionChooseDialogItem(StringResources.PositionChooseDialog_LocalPosition, localCh?.Title, localPage.HasValue ? string.Format(StringResources.PositionChooseDialog_ReaderPage, localPage.Value) : string.Empty),
                new PositionChooseDialogItem(StringResources.PositionChooseDialog_RemotePosition, remoteCh?.Title, remotePage.HasValue ? string.Format(StringResources.PositionChooseDialog_ReaderPage, remotePage.Value) : string.Empty)
            }).Subscribe(result =>
            {
                // Index 0 keeps the local position: it is saved and sent through
                // BookPositionService for this book and owner id. Index 1 jumps to the remote
                // position. Any other index does neither but still clears the state below.
                if (result.SelectedIndex == 0)
                {
                    SaveLastPosition();
                    BookPositionService.SendPosition(_openedEpub.Id, BookPositionRequestOwnerId, true);
                }
                else if (result.SelectedIndex == 1)
                {
                    // Reads the field into a local once, so the HasValue check and the Value used
                    // for the jump see the same value.
                    var remotePosition = _remotePosition;
                    if (remotePosition.HasValue)
                        GoToPosition(remotePosition.Value);
                }

                // Runs for every result, so the chooser is settled once per remote position,
                // whatever the user picked.
                _remotePosition = null;
                _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
            });
        }

        /// <summary>
        /// With restoreLater false the remote position and pending dialog subscription are dropped
        /// as well, so nothing brings the chooser back.
        /// </summary>
        private void HidePositionChoose(bool restoreLater)
        {
            Log.Verbose(this, $"HidePositionChoose restoreLater={restoreLater}");
            DialogService.HidePositionChooseDialog();

            if (restoreLater)
                return;

            _remotePosition = null;
            _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
        }

        /// <summary>
        /// The position is saved on stop only when a book is open and _positionModified is set.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            if (_openedEpub == null || !_positionModified)
            {
                return;
            }
            SaveLastPosition();
        }

        /// <summary>
        /// Under _saveLastPosLock, concurrent saves are serialized. The encoded position goes into
        /// both LastAccessPosition and LastLocalPosition, and access and modification times are
        /// stamped. Without an encoded position, only progress and read state are updated before
        /// saving.
        /// </summary>
        private void SaveLastPosition()
        {
            lock (_saveLastPosLock)
            {
                if (_lastPosEncoded.HasValue)
                {
                    _openedEpub.LastAccessPosition = _lastPosEncoded.Value;
                    _openedEpub.LastAccess = DateTime.Now;
                    _openedEpub.LastModificationDate = DateTime.Now;
                    _openedEpub.LastLocalPosition = _lastPosEncoded.Value;
                }
                _openedEpub.Progress = _bookReadProgress;
                // Read state follows progress. A book with an EndDate but progress below 100 is
                // marked unread, and progress of exactly 100 with no EndDate is marked read.
                // Example: progress 99 with no EndDate, or 100 with an EndDate already set,
                // changes nothing here.
                if (_openedEpub.EndDate.HasValue && _openedEpub.Progress < 100)
                {
                    _bookRatingService.MarkItemAsUnread(_openedEpub.Id);
                }
                if (_openedEpub.Progress == 100)
                {
                    if (!_openedEpub.EndDate.HasValue)
                    {
                        _bookRatingService.MarkItemAsRead(_openedEpub.Id);
                    }
                }
                
                // The entity is saved only after all its fields are set, and the document cache
                // updater is finished with false.
                Repository.Save(_openedEpub);
                DocumentCache.FinishUpdater(false);
                if (_lastPosEncoded.HasValue)
                {
                    // The decoded position is logged only when a position was actually written.
                    Log.Warning(this, "saved position: {0}", VersionInfo.decodePosition(_lastPosEncoded.Value));
                }
            }
        }

        /// <summary>
        /// The rating result is handled on the UI scheduler, and a cancelled result stores nothing.
        /// The dialog-shown flag is set right after subscribing, so it is recorded even when the
        /// user cancels.
        /// </summary>
        private void ShowUserRatingDialog()
        {
            DialogService.ShowUserRatingDialog(_openedEpub.IconUrl)
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    if(result.Cancelled) return;
                    _bookRatingService.SetUserRating(_openedEpub.Id, result.UserRating);
                    _logService.LogEvent(Tag, string.Format("Item with id = {0} has new user rating {1}", _openedEpub.Id, result.UserRating));
                });
            _bookRatingService.SetUserRatingDialogWasShown(_openedEpub.Id);
        }

        /// <summary>
        /// Back closes one layer at a time, in a fixed order: text selection, then the search bar,
        /// the search view and the zoomed image. Only when none is open does the base handler get
        /// the press.
        /// </summary>
        protected override void ProcessBackPress()
        {
            if (_inSelectionMode)
            {
                StopSelectingText();
            }
            else if (_searchState.IsSearchBarVisible)
            {
                ExitSearchMode();
            }
            else if (IsSearchVisible)
            {
                ToggleSearchView();
            }
            else if (IsImageZoomVisible)
            {
                HideZoomedImage();
            }
            else
            {
                base.ProcessBackPress();
            }
        }

        protected override bool CanExit()
        {
            // True only when the base allows exit and none of the four layers handled by
            // ProcessBackPress is open.
            return base.CanExit() && !_searchState.IsSearchBarVisible && !IsSearchVisible && !IsImageZoomVisible && !_inSelectionMode;
        }

        /// <summary>
        /// When exit is allowed, the base back handling runs and any exception it throws is written
        /// to the action log instead of propagating. Otherwise the press goes to ProcessBackPress
        /// to close the topmost layer.
        /// </summary>
        public override void OnBackPressed()
        {
            if (CanExit())
            {
                try
                {
                    base.OnBackPressed();
                }
                catch (Exception ex)
                {
                    AddToActionsLog("OnBackPressed {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
            else
            {
                ProcessBackPress();
            }
        }

        /// <summary>
        /// Packs the live objects into WP7ReaderState for the activity that replaces this one after
        /// a configuration change. The search-end handler is removed first because the text finder
        /// travels with _searchState into the new instance.
        /// </summary>
        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
            if (_searchState != null && _searchState.TextFinder != null)
            {
                _searchState.TextFinder.OnSearchEnd -= EpubTextFinder_OnSearchEnd; 
            }

            LogDebugEpubEvent("RetainNonConfigInstance");
            // The base class retains its own import state; its importer and last seen import state
            // are copied into the combined object.
            var importState = base.OnRetainCustomNonConfigurationInstance() as ImportBookState;
            // This flag makes OnDestroy keep the controller, cover image, zoomed image and command
            // parser alive, since they are handed over here.
            _willBeRecreated = true;
            // ViewHeight and ViewWidth are -1 when there is no HTML processor. OpenEpub treats -1
            // as unknown size and then skips invalidating chapters.
            return new WP7ReaderState
            {
                Controler = _controler,
                CurrentChapter = _currentChapter,
                PreviousChapter = _previousChapter,
                EpubTitle = _epubTitle,
                TocImage = _cachedCoverImage,
                Importer = importState.Importer,
                LastSeenImportState = importState.LastSeenImportState,
                ViewHeight = _controler != null && _controler.HtmlProcessor != null ? _controler.HtmlProcessor.CurrentConfig.PageHeight : -1,
                ViewWidth = _controler != null && _controler.HtmlProcessor != null ? _controler.HtmlProcessor.CurrentConfig.PageWidth : -1,
                ZoomedImage = _zoomedImage,
                Parser = _commandParser,
                ActionLog = _actionLog,
                GoBackStack = _goBackStack,
                SearchState = _searchState,
                Toc = _tocItems,
                PositionModified = _positionModified,
                LastPosEncoded = _lastPosEncoded,
                WasRemotePositionRetrived = _wasRemotePositionRetrived,
                EpubId = _epubId,
            };
        }

        protected override void OnDestroy()
        {
            _disposing = true;

            // Cancels any delayed position send queued for this book and this owner id.
            if(_openedEpub != null)
                BookPositionService.CancelSendingPositionWithDelay(_openedEpub.Id, BookPositionRequestOwnerId);

            RalmetraApplication.CurrentEpubReader = null;
            
            // Each handler is removed only when its source object exists, so views and the text
            // finder stop referring to this activity.
            if (_webViewClient != null)
            {
                _webViewClient.PageFinished -= WebViewClient_PageFinished;
            }

            _commandParser?.ClearContext();

            _loadTimer?.Dispose();
            _loadTimer = null;

            if (GoBackButton != null)
            {
                GoBackButton.Click -= GoBackButton_Click;
            }            
            
            if (SearchButton != null)
            {
                SearchButton.Click -= SearchButton_Click;
            }

            if (AddBookmarkButton != null)
            {
                AddBookmarkButton.Click -= AddBookmarkButton_Click;
            }

            if (SelectionOverlay != null)
            {
                SelectionOverlay.Down -= SelectionOverlay_Down;
                SelectionOverlay.Up -= SelectionOverlay_Up;
                SelectionOverlay.Move -= SelectionOverlay_Move;
                SelectionOverlay.Leave -= SelectionOverlay_Leave;
            }

            // All three handlers are removed from the finder: two attached elsewhere and the
            // search-end handler also removed on retain.
            if (_searchState != null && _searchState.TextFinder != null)
            {
                _searchState.TextFinder.OnSearchHit -= TextFinder_OnSearchHit;
                _searchState.TextFinder.OnSearchEnd -= TextFinder_OnSearchEnd;
                _searchState.TextFinder.OnSearchEnd -= EpubTextFinder_OnSearchEnd;
            }

            if (MarkBarBackButton != null)
            {
                MarkBarBackButton.Click -= MarkBarBackButton_Click;
                MarkBarApplyButton.Click -= MarkBarApplyButton_Click;
            }

            if (SearchBarBackButton != null)
            {
                SearchBarBackButton.Click -= SearchBarBackButton_Click;
            }
            
            if (SearchBarPrevButton != null)
            {
                SearchBarPrevButton.Click -= SearchBarPrevButton_Click;
            }

            if (SearchBarFwdButton != null)
            {
                SearchBarFwdButton.Click -= SearchBarFwdButton_Click;
            }

            // The base teardown runs before the web view is destroyed, JS callbacks are cleaned up
            // and the progress indicator is hidden.
            base.OnDestroy();
            DestroyWebview();
            CleanupJsCallbacks();
            HideProgress(this);

            if (_controler != null && _controler.HtmlProcessor != null)
            {
                _controler.HtmlProcessor.OnConfigurationChanged -= HtmlProcessor_OnConfigurationChanged;
            }

            {
                // On recreation the method stops here. The controller, images and parser now
                // belong to the new instance through WP7ReaderState, and _remotePosition stays
                // set.
                if (_willBeRecreated)
                {
                    return;
                }

                // Final close: the pending chooser is dropped and a BookClose analytics event is
                // sent with the document name.
                _remotePosition = null;
                _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
                
                if (_openedEpub != null)
                {
                    RalmetraApplication.GASendEvent("Book", "BookClose", _openedEpub.DocumentName, 0);
                }

                if (_controler != null)
                {
                    if (_controler.HtmlProcessor != null)
                    {
                        _controler.HtmlProcessor.OnConfigurationChanged -= HtmlProcessor_OnConfigurationChanged;
                    }

                    // The controller is disposed after its configuration handler has been
                    // detached, then the reference is cleared.
                    _controler.Dispose();
                    _controler = null;
                }

                if (_cachedCoverImage != null)
                {
                    _cachedCoverImage.Dispose();
                    _cachedCoverImage = null;
                }

                if (_zoomedImage != null)
                {
                    _zoomedImage.Dispose();
                    _zoomedImage = null;
                }

                // Disposable helpers are released and the remaining references are cleared, so the
                // finished activity holds none of them.
                _commandParser?.Dispose();
                _commandParser = null;
                _storedState = null;
                _jsInterface = null;
                _webViewClient = null;
                _timeStats = null;
            }
        }

        #region KEYBOARD EVENTS

        /// <summary>
        /// Key events arrive here before focused views. On touch screens, D-pad up and down are
        /// consumed with no action, and left and right are treated as PageUp and PageDown. On other
        /// devices, D-pad keys act only on the Down action, moving focus among menu buttons,
        /// switching TOC tabs or turning pages. Cases that do not return fall to the base
        /// dispatcher.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            switch (e.KeyCode)
            {
                case Keycode.DpadUp:
                    {
                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            return true;
                        }
                        else if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down && _menuVisible && CanExit())
                        {
                            // With the menu open, up moves focus GoBack, then AddBookmark, then
                            // Settings. From any other focused view it calls ToggleBookMenu with
                            // the current visibility, true here, which closes the menu.
                            var focused = Window.CurrentFocus;
                            if (focused == GoBackButton)
                            {
                                AddBookmarkButton.RequestFocus();
                            }
                            else if (focused == AddBookmarkButton)
                            {
                                SettingsBtn.RequestFocus();
                            }
                            else
                            {
                                ToggleBookMenu(_menuVisible);
                            }
                            return true;
                        }
                    }
                    break;

                case Keycode.DpadDown:
                    {
                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            return true;
                        }
                        else if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down)
                        {
                            var focused = Window.CurrentFocus;
                            
                            // With the menu open, down moves any of the four top buttons to
                            // AddBookmark, and AddBookmark to GoBack. Other focus is consumed
                            // without moving. With the menu closed the key falls to the base
                            // dispatcher.
                            if (_menuVisible && CanExit())
                            {
                                if (focused == BackBtn || focused == TocBtn || focused == SearchButton || focused == SettingsBtn)
                                {
                                    AddBookmarkButton.RequestFocus();
                                }
                                else if (focused == AddBookmarkButton)
                                {
                                    GoBackButton.RequestFocus();
                                }
                                return true;
                            }
                        }
                    }
                    break;

                case Keycode.DpadLeft:
                    {
                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            // Reuses the PageUp handling, which turns the page or scrolls the TOC
                            // or search list and then clears focus.
                            goto case Keycode.PageUp;
                        }
                        else if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down)
                        {
                            // On a non-touch device, left selects the previous TOC tab, moves
                            // focus from GoBack to AddBookmark when the menu is open, or turns
                            // back one page when CanToggleBookMenu allows. Other cases go to the
                            // base dispatcher.
                            if (IsTocFragmentVisible)
                            {
                                TocFragment.PreviousTab();
                                return true;
                            }
                            else if (_menuVisible && CanExit())
                            {
                                var focused = Window.CurrentFocus;
                                if (focused == GoBackButton)
                                {
                                    AddBookmarkButton.RequestFocus();
                                    return true;
                                }
                            }
                            else if (CanToggleBookMenu())
                            {
                                JsPrevPage();
                                return true;
                            }
                        }
                    }
                    break;

                case Keycode.DpadRight:
                    {
                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            goto case Keycode.PageDown;
                        }
                        else if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down)
                        {
                            if (IsTocFragmentVisible)
                            {
                                TocFragment.NextTab();
                                return true;
                            }
                            else if (!_menuVisible && CanExit())
                            {
                                if (CanToggleBookMenu())
                                {
                                    JsNextPage();
                                    return true;
                                }
                            }
                        }
                    }
                    break;

                case Keycode.DpadCenter:
                    {
                        // The centre key only opens the menu when it is hidden; closing uses up,
                        // the menu button or back.
                        if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down && !_menuVisible && CanExit())
                        {
                            ToggleBookMenu(_menuVisible);
                            return true;
                        }
                    }
                    break;
                case Keycode.Button15: // -- Menu
                    {
                        // On non-touch devices this closes an open menu, or long-clicks the
                        // current TOC entry when the TOC is shown. Otherwise the key goes to base
                        // handling.
                        if (!DeviceHardwareUtils.IsTouchScreen && e.Action == KeyEventActions.Down)
                        {
                            if (_menuVisible && CanExit())
                            {
                                ToggleBookMenu(_menuVisible);
                                return true;
                            }
                            else if (IsTocFragmentVisible)
                            {
                                TocFragment.LongClick();
                                return true;
                            }
                        }
                    }
                    break;

                // Acts only on the Down action but returns true for every action, so key-ups are
                // consumed too. OneHandPageChange makes PageUp turn forward as well. On touch
                // screens, focus is cleared after each event.
                case Keycode.PageUp:
                    {
                        if (e.Action == KeyEventActions.Down)
                        {
                            if (IsTocFragmentVisible)
                            {
                                if (DeviceHardwareUtils.IsTouchScreen)
                                {
                                    TocFragment.ScrollUp();
                                }
                                else
                                {
                                    TocFragment.PreviousTab();
                                }
                            }
                            else if (IsSearchVisible)
                            {
                                // Search scrolling happens only on touch screens. On other
                                // devices, PageUp with search shown is consumed without action.
                                if (DeviceHardwareUtils.IsTouchScreen)
                                {
                                    SearchFragment.ScrollUp();
                                }
                            }
                            else if (CanToggleBookMenu())
                            {
                                if (Config.Instance.ViewerSettings.OneHandPageChange)
                                {
                                    JsNextPage();
                                }
                                else
                                {
                                    JsPrevPage();
                                }
                            }
                        }

                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            ClearFocus();
                        }
                        return true;
                    }

                // Mirrors PageUp, except that the page always turns forward regardless of
                // OneHandPageChange.
                case Keycode.PageDown:
                    {
                        if (e.Action == KeyEventActions.Down)
                        {
                            if (IsTocFragmentVisible)
                            {
                                if (DeviceHardwareUtils.IsTouchScreen)
                                {
                                    TocFragment.ScrollDown();
                                }
                                else
                                {
                                    TocFragment.NextTab();
                                }
                            }
                            else if (IsSearchVisible)
                            {
                                if (DeviceHardwareUtils.IsTouchScreen)
                                {
                                    SearchFragment.ScrollDown();
                                }
                            }
                            else if (CanToggleBookMenu())
                            {
                                JsNextPage();
                            }
                        }

                        if (DeviceHardwareUtils.IsTouchScreen)
                        {
                            ClearFocus();
                        }
                        return true;
                    }
            }

            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Volume keys act as page keys when VolumeCtrl is on or the device is an InkBook. TOC and
        /// search scrolling apply only on the listed device models; on others, the key is consumed
        /// with no action while the TOC or search is shown.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.VolumeUp:
                    {
                        if (Config.Instance.ViewerSettings.VolumeCtrl || DeviceHardwareUtils.IsInkBook)
                        {
                            if (IsTocFragmentVisible)
                            {
                                if (DeviceHardwareUtils.IsInkBook || DeviceHardwareUtils.Is67Carta2Plus || DeviceHardwareUtils.Is67CartaPlus || DeviceHardwareUtils.Is76CartaPlus)
                                {
                                    TocFragment.ScrollUp();
                                    return true;
                                }
                            }
                            else if (IsSearchVisible)
                            {
                                if (DeviceHardwareUtils.IsInkBook || DeviceHardwareUtils.Is67Carta2Plus || DeviceHardwareUtils.Is67CartaPlus || DeviceHardwareUtils.Is76CartaPlus)
                                {
                                    SearchFragment.ScrollUp();
                                    return true;
                                }
                            }
                            else if (CanToggleBookMenu())
                            {
                                // As with PageUp, OneHandPageChange makes volume-up turn forward
                                // too.
                                if (Config.Instance.ViewerSettings.OneHandPageChange)
                                {
                                    JsNextPage();
                                }
                                else
                                {
                                    JsPrevPage();
                                }
                            }
                            return true;
                        }
                    }
                    break;
                // Volume-down always turns forward when page turning is allowed.
                case Keycode.VolumeDown:
                    {
                        if (Config.Instance.ViewerSettings.VolumeCtrl || DeviceHardwareUtils.IsInkBook)
                        {
                            if (IsTocFragmentVisible)
                            {
                                if (DeviceHardwareUtils.IsInkBook || DeviceHardwareUtils.Is67Carta2Plus || DeviceHardwareUtils.Is67CartaPlus || DeviceHardwareUtils.Is76CartaPlus)
                                {
                                    TocFragment.ScrollDown();
                                    return true;
                                }
                            }
                            else if (IsSearchVisible)
                            {
                                if (DeviceHardwareUtils.IsInkBook || DeviceHardwareUtils.Is67Carta2Plus || DeviceHardwareUtils.Is67CartaPlus || DeviceHardwareUtils.Is76CartaPlus)
                                {
                                    SearchFragment.ScrollDown();
                                    return true;
                                }
                            }
                            else if (CanToggleBookMenu())
                            {
                                JsNextPage();
                            }
                            return true;
                        }
                    }
                    break;
                // The Menu key is always consumed, but it toggles the menu only when no other
                // layer is open.
                case Keycode.Menu:
                    {
                        if (CanToggleBookMenu())
                        {
                            ToggleBookMenu(_menuVisible);
                        }
                        return true;
                    }
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// False while the TOC, search view, search bar, a popup or text selection is active, and
        /// false when _searchState is null. It also gates every key-driven page turn.
        /// </summary>
        private bool CanToggleBookMenu()
        {
            return !IsTocFragmentVisible && !IsSearchVisible && _searchState != null && !_searchState.IsSearchBarVisible && !PopupIsShowing && !_inSelectionMode;
        }

        /// <summary>
        /// Volume key-ups are consumed under the same condition as in OnKeyDown, so the matching up
        /// event never reaches the base handler either.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (Config.Instance.ViewerSettings.VolumeCtrl || DeviceHardwareUtils.IsInkBook)
            {
                if (keyCode == Keycode.VolumeUp || keyCode == Keycode.VolumeDown)
                {
                    return true;
                }
            }

            return base.OnKeyUp(keyCode, e);
        }

        #endregion

        #region HTML FUNCTIONS

        /// <summary>
        /// Clears JS callbacks and detaches the configuration handler before options are set up. It
        /// creates a controller only if none was kept from a previous instance, then resolves the
        /// book and its title and lets OpenEpub continue.
        /// </summary>
        private void LoadEpub()
        {
            AddToActionsLog("LoadEpub() started");

            CleanupJsCallbacks();

            if (_controler != null && _controler.HtmlProcessor != null)
            {
                _controler.HtmlProcessor.OnConfigurationChanged -= HtmlProcessor_OnConfigurationChanged;
            }

            SetupConfigurableOptions();

            if (_controler == null)
            {
                _controler = new EpubControler(null);
            }

            // For an external file, the progress title is the file name without extension taken
            // from the intent data path; otherwise it comes from the name extra.
            ShowOpenProgress(string.Format(StringResources.OpeningPublicationFmt, external ? Path.GetFileNameWithoutExtension(Intent.Data.Path) : Intent.GetStringExtra("name")), true);

            if (external)
            {
                _epubTitle = Path.GetFileNameWithoutExtension(Intent.Data.Path);
            }
            else
            {
                // A book kept in stored state is reused. Otherwise the id comes from the
                // open_doc_id extra, and when that extra is absent (-1) it falls back to the
                // stored EpubId.
                if (_storedState != null && _storedState.OpenedEpub != null)
                {
                    _openedEpub = new VersionInfoWrapper(_storedState.OpenedEpub);
                    _epubTitle = _storedState.EpubTitle;
                }
                else
                {
                    long vid = Intent.GetLongExtra("open_doc_id", -1);
                    if (vid == -1 && _storedState != null)
                    {
                        vid = _storedState.EpubId;
                    }
                    _epubId = vid;
                    AddToActionsLog("LoadEpub OPEN_DOC_ID={0}", vid);
                    _openedEpub = Repository.GetById(vid);
                    Config.Instance.ViewerSettings.LastBookVersionInfoId = _openedEpub.Id;
                    _openedEpub.PresentationMode = PresentationMode.Reader;
                    SwitchPresentationModeButton.Visibility = CanSwitchToAudio ? ViewStates.Visible : ViewStates.Gone;
                    
                    AddToActionsLog("LoadEpub openedEpub==null ? {0}", _openedEpub == null);

                    // If the content path cannot be resolved, the error is reported and the
                    // activity finishes. It returns before _loadReady is set, so OpenEpub is never
                    // reached.
                    string contentPath = null;
                    try
                    {
                        contentPath = Docs.getContentPath(_openedEpub.VersionInfo, "epub");
                    }
                    catch(Exception ex)
                    {
                        SendReport(ex);
                        Finish();
                        return;
                    }
                    AddToActionsLog("LoadEpub {0}", contentPath);
                    _epubTitle = Issue.getDisplayName(_openedEpub.VersionInfo);
                }
            }
            // OpenEpub needs this flag together with _webviewSizeChanged, so the load starts only
            // once both the book and the web view size are ready.
            _loadReady = true;
            OpenEpub();
        }

        /// <summary>
        /// Runs once both readiness flags are set. Clearing _loadReady at once means each LoadEpub
        /// call starts at most one load.
        /// </summary>
        private void OpenEpub()
        {
            AddToActionsLog("OpenEpub() started");

            if (!_loadReady || !_webviewSizeChanged)
            {
                return;
            }

            _loadReady = false;

            var browserHeight = _browserHeight;
            var browserWidth = _browserWidth;
            // Position
            VersionInfo.EpubPosition epubPos = null;

            // A position extra wins over the book's OpenPosition; external files start with no
            // position. Example: extra 12345 is used as is, and a missing extra (-1) falls back to
            // OpenPosition.
            var pos = Intent.GetLongExtra("position", -1);
            long? encodedPos = null;

            if (!external)
            {
                encodedPos = pos != -1 ? pos : _openedEpub.OpenPosition;
            }

            _lastPosEncoded = encodedPos;

            // If the stored value cannot be decoded, the book opens at chapter 0, offset 0, and
            // _lastPosEncoded is cleared so that SaveLastPosition does not write the bad value
            // back.
            try
            {
                epubPos = encodedPos.HasValue ? VersionInfo.decodePosition(encodedPos.Value) : null;
            }
            catch (Exception ex)
            {
                LogEpubEvent(string.Format("failed to decode position {0}: {1}", encodedPos.HasValue ? encodedPos.Value.ToString() : "NULL", ex));
                epubPos = new VersionInfo.EpubPosition() {chapterIndex = 0, position = 0};
                _lastPosEncoded = null;
            }

            // Only offsets above 300 install a JsGoToPosition jump that runs after the chapter
            // loads. Example: offset 250 sets no jump, while offset 1200 stores 1200 as the
            // argument for the jump.
            if (epubPos != null && epubPos.position > 300)
            {
                _currPositionInChapter = epubPos.position;
                _onChapterLoadedArg = epubPos.position;
                _runOnChapterLoaded = (o) => JsGoToPosition(o);
            }

            var extPath = external ? Intent.Data.Path : string.Empty;
            // The HTML processor and container are taken from the stored controller, so a
            // recreated activity reuses the already opened book.
            var htmlProcesor = _storedState != null && _storedState.Controler != null ? _storedState.Controler.HtmlProcessor : null;
            var container = _storedState != null && _storedState.Controler != null ? _storedState.Controler.Container : null;
            
            if (_storedState != null)
            {
                _currentChapter = _storedState.CurrentChapter;
                _previousChapter = _storedState.PreviousChapter;

                // Chapters are invalidated only when both stored dimensions are known and either
                // differs from the current browser size. Example: 800x600 stored and 600x800 now
                // after rotation.
                if (_storedState.ViewHeight != -1 && _storedState.ViewWidth != -1)
                {
                    if (_storedState.ViewHeight != browserHeight || _storedState.ViewWidth != browserWidth)
                    {
                        InvalidateChapters();
                    }
                }
            }

            LogEpubEvent(string.Format("load epub extPath={0}, pos=[{1}], id={2}, version={3}, title={4}", extPath, epubPos, _openedEpub != null ? _openedEpub.DocumentId : -1, _openedEpub != null ? _openedEpub.Version : -1, _openedEpub != null ? _openedEpub.DocumentName : string.Empty));

            // The array order must match what LoadEpubBackgroundWorker unpacks. The browser size
            // was copied to locals above, and the load runs on the thread pool instead of the UI
            // thread.
            object[] arg = new object[] { browserHeight, browserWidth, epubPos, _controler, external, extPath, htmlProcesor, container, _commandParser };
            ThreadPool.QueueUserWorkItem(LoadEpubBackgroundWorker, arg);
            AddToActionsLog("OpenEpub() finished");
        }

        #endregion HTML FUNCTIONS
    }
}
