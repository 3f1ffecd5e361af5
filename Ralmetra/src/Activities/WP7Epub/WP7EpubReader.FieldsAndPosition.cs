/*
 * Part of the EPUB reader activity. It declares services resolved from the IoC container, along
 * with synchronisation and loading state and the exception and TOC types used elsewhere in the
 * class. It also implements jumping to an encoded position, confirmed deletion of bookmarks and
 * quotes, and touch forwarding to the web view. GoToPosition decodes a packed position into a
 * chapter and an offset, then hands both to LoadChapter. Both delete methods show a yes/no dialog
 * and act only when the answer arrives on the UI scheduler.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Daltevan.DownloadManager.Android;
using Java.IO;
using Java.Lang;
using Java.Util.Regex;
using Ralmetra.Android.Common.IO.Db.Documents;
using Ralmetra.Android.Common.Services;
using Ralmetra.Android.IO;
using Ralmetra.Android.Native;
using Ralmetra.App.UI;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Data.Responses;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Utils;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Fragments;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reading;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.SelfPublishing;
using Ralmetra.Mobile.Common.Stats;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Common.Tts;
using Ralmetra.Mobile.Common.Tts.EpubServer;
using Ralmetra.Mobile.Common.Utils;
using Ralmetra.Mobile.Configuration;
using Ralmetra.Mobile.Db.IO.AssetProvidersImpl;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI.Services;
using Ralmetra.Mobile.UI.ViewModels.Reading;
using Ralmetra.Mobile.Utils;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.ReferencesTab;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Tts.Common;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Reader.View.Adapters.Db;
using Ralmetra.Reader.View.Adapters.Device;
using Ralmetra.Reader.View.Adapters.UI;
using Ralmetra.UI.Utils;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Ralmetra.Activities.WP7;
using Ralmetra.Android.Db.Database;
using Ralmetra.Android.Sync.Sync;
using Ralmetra.Api.Auth.Model;
using Exception = System.Exception;
using Ralmetra.Com;
using Ralmetra.Mobile.AudioPlayer.Service;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.Common.Images;
using Ralmetra.Mobile.Dialogs.Dialogs;

using Math = System.Math;
using Thread = System.Threading.Thread;
using Uri = System.Uri;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Reader.Db.Services;
using Ralmetra.Reader.Tts.Services;
using Ralmetra.WindowsPhone.Settings;
using HelpActivity = Ralmetra.Fragments.HelpAcitvity;
using Ralmetra.Services.Contracts;

namespace Ralmetra.Activities.WP7Epub
{
    public partial class WP7EpubReader : ReadActivity, BookSearchFragment.IBookSearchFragmentListener, BookImageZoomFragment.IBookImageZoomFragmentListener
    {
        /// <summary>
        /// Resolved once from the IoC container when the activity instance is constructed; the
        /// getter only returns that same instance.
        /// </summary>
        private IBookPositionService BookPositionService { get; } = IoCContainer.Instance.Resolve<IBookPositionService>();

        private IVersionInfoRepository Repository { get; } = IoCContainer.Instance.Resolve<IVersionInfoRepository>();

        /// <summary>
        /// Service used to synchronize book ratings to api.
        /// </summary>
        private readonly IBookRatingService _bookRatingService = IoCContainer.Instance.Resolve<IBookRatingService>();
        /// <summary>
        /// Controller of book rating sync logic.
        /// </summary>
        private readonly IBookRatingController _bookRatingController = IoCContainer.Instance.Resolve<IBookRatingController>();

        private readonly ILogService _logService = IoCContainer.Instance.Resolve<ILogService>();

        /// <summary>
        /// Static, so one identifier is generated per process and shared by every reader instance.
        /// </summary>
        private static readonly Guid BookPositionRequestOwnerId = Guid.NewGuid();

        /// <summary>
        /// Assigning a new subscription to a SerialDisposable disposes the previous one, so at most
        /// one position-choice dialog subscription stays live.
        /// </summary>
        private readonly SerialDisposable _showPositionChooseDialogSubscription = new SerialDisposable();

        private DateTime _dontSyncValidUntil = DateTime.MaxValue;

        private Queue<string> _jsCmdQueue = new Queue<string>();

        /// <summary>
        /// Created unsignalled, so any wait on it blocks until Set is called.
        /// </summary>
        private readonly ManualResetEvent _epubLoadedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Holds only the current remote position subscription; assigning a new one disposes the
        /// old one.
        /// </summary>
        private readonly SerialDisposable _remotePositionStreamDisposable = new SerialDisposable();

        /// <summary>
        /// Szersza nazwa wyjatku - pozwala rozrozniæ czy to ten rzucony przez mnie czy native.
        /// </summary>
        private class RenderTimeoutException : Exception
        {
            public RenderTimeoutException() { }
        }

        private class ScriptExecutionException : Exception
        {
            /// <summary>
            /// Has no initialiser, so it is 0 unless assigned.
            /// </summary>
            internal int Line;
        }

        private class WP7TocItem : Ralmetra.ViewModel.TableOfContentsItem
        {
        }

        private object _loadingPanelLock = new object();
        private DateTime _lastFullRefreshReq = DateTime.MinValue;

        private object _saveLastPosLock = new object();
        private object _markBarInitLock = new object();
        private object _errLock = new object();
        private object _progressLayerLock = new object();

        /// <summary>
        /// 1024 is only the initial capacity; the list still grows past it.
        /// </summary>
        private List<string> _actionLog = new List<string>(1024);

        public override void GoToPosition(long position)
        {
            HideToc();

            // decodePosition splits the packed long into a spine chapter index and a position
            // within that chapter.
            var pos = VersionInfo.decodePosition(position);

            // Picks the TOC entry whose SpineIndex matches; if none does, falls back to the first
            // entry, and First throws InvalidOperationException when _toc is empty.
            var chapter = _toc
                .Where(x => x.SpineIndex == pos.chapterIndex).FirstOrDefault();
            if (chapter == null)
                chapter = _toc.First();

            // The decoded position is passed twice, with JsGoToPosition given to LoadChapter as
            // the delegate.
            LoadChapter(chapter, JsGoToPosition, pos.position, pos.position);
        }

        public override void DeleteBookmark(IBookmark bookmark)
        {
            string msg = string.Format(StringResources.remove_bookmark_ack, bookmark.Name);
            // The result is observed on the UI scheduler so the removal and the TOC refresh touch
            // views on the UI thread.
            DialogService.ShowMessageDialog(msg, StringResources.Yes, StringResources.No)
                .SubscribeOn(ScheduleProvider.UiScheduler)
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    if (result == DialogResult.Positive)
                    {
                        UserItem.remove(NotesTab.Bookmarks, bookmark);
                        TocFragment?.UpdateBookmarks();
                    }
                    // Runs whatever the answer, so position info is refreshed even when the user
                    // declines.
                    UpdatePositionInfo(true);
                });
        }

        public override void DeleteQuote(IQuote quote)
        {
            // Quotes longer than 60 characters are cut to their first 60 plus "...", so a
            // 100-character quote shows as 63 characters; null or short text is used unchanged.
            string text = quote.Text != null && quote.Text.Length > 60 ? quote.Text.Substring(0, 60) + "..." : quote.Text;
            string msg = string.Format(StringResources.remove_quote_ack, text);
            DialogService.ShowMessageDialog(msg, StringResources.Yes, StringResources.No)
                .SubscribeOn(ScheduleProvider.UiScheduler)
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    // Unlike DeleteBookmark, nothing is refreshed when the user declines.
                    if (result == DialogResult.Positive)
                    {
                        UserItem.remove(NotesTab.Quotes, quote);
                        TocFragment?.UpdateQuotes();
                    }
                });
        }

        #region Android event management

        private void ClearFocus()
        {
            var currentFocus = this.Window.CurrentFocus;
            currentFocus?.ClearFocus();
        }

        /// <summary>
        /// Static, so it is shared across reader instances and outlives a single activity within
        /// the process.
        /// </summary>
        private static Orientation? _lastOnResumeOrientation = null;

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e == null)
                return false;

            // The web view gets the event first; the base activity handles it only when the web
            // view is null or does not consume it.
            bool consumed = Webview?.OnTouchEvent(e) ?? false;
            if (!consumed)
                consumed = base.OnTouchEvent(e);
            return consumed;
        }

        #endregion
    }
}
