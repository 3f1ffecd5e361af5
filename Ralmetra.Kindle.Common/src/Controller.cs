/*
 * Connects USB device detection, account state and book synchronization to the desktop windows,
 * and forwards progress to the host through its public events. The USB handler's detect,
 * disconnect, stop-attaching and id-request callbacks decide which dialog or sync to run. Each run
 * goes through the single SynchronizationFlow held in _syncContext, which SetupSyncContext
 * replaces and the disconnect, logout and Dispose paths set to None. Flow events are marshalled
 * onto the UI thread through the dispatcher and raised again as this class's own events, which
 * also drive the tray notifications. Loaded shows the first window and starts an hourly timer
 * whose update checks wait for the running sync and for the user to go idle.
 */
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using static Ralmetra.Kindle.Common.Events.DomainEvents;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Views;
using Ralmetra.Kindle.Reporting;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.UsbCommon.Events;
using Ralmetra.Kindle.Update;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;
using Optional.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common
{
    /// <summary>
    /// Owns the windows it opens and the current sync flow; Dispose releases the Rx subscriptions,
    /// the current flow and the update timer.
    /// </summary>
    public sealed class Controller : IDisposable
    {
        /// <summary>
        /// Requested banner size, sent as ImageWidth and ImageHeight in the promo image request
        /// built by GetBanners.
        /// </summary>
        private const int BannerWidth = 290;
        private const int BannerHeight = 243;

        private readonly Sync.ISyncManager sync;
        private readonly Storage.IBooksStorage store;
        /// <summary>
        /// Holds the App settings, the User and the Update record; most changes made here are
        /// written back with SaveAsync.
        /// </summary>
        private readonly Db.IKindleDatabase db;
        private readonly Db.IDbSecurity security;
        /// <summary>
        /// Not used directly; it is handed to every SynchronizationFlow that SetupSyncContext
        /// creates.
        /// </summary>
        private readonly Sync.IMobiTextLengthRetriever lengthRetriever;
        /// <summary>
        /// Every view update from a non-UI path goes through RunOnUIThread, which takes a delegate
        /// and a state object, usually null.
        /// </summary>
        private readonly UsbCommon.IUIDispatcher _dispatcher;
        private readonly UpdateChecker checker;
        /// <summary>
        /// Used only to create the catalogue connection that requests banners.
        /// </summary>
        private readonly Sync.IConnectionFactory _connectionFactory;
        /// <summary>
        /// Supplies the catalogue service URL for the banner request.
        /// </summary>
        private readonly Sync.IConnectionSettings _connectionSettings;
        /// <summary>
        /// Passed to StartView and AboutView when they are shown.
        /// </summary>
        private readonly Sync.ICountryService _countryService;
        /// <summary>
        /// Receives queued cover downloads from DownloadMissingCovers and publishes finished ones
        /// on CoverDownloadedStream.
        /// </summary>
        private readonly Download.ICoverDownloadService _coverDownloadService;

        /// <summary>
        /// Starts signalled, meaning no book selection is being prepared; ShowBookSelection resets
        /// it and sets it again when done.
        /// </summary>
        private readonly System.Threading.ManualResetEventSlim _loadingBookSelectionSync = new System.Threading.ManualResetEventSlim(true);
        /// <summary>
        /// Holds the subscriptions of the current book selection window; Clear is used instead of
        /// Dispose so the composite stays usable for the next window.
        /// </summary>
        private readonly CompositeDisposable _booksSelectionSubscriptions = new CompositeDisposable();
        /// <summary>
        /// Holds the USB event stream subscriptions made in the constructor, released in Dispose.
        /// </summary>
        private readonly CompositeDisposable _usbEventsSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Some only while the attach wizard window is open; Handler_OnKindleDetected checks it to
        /// leave detection to that window.
        /// </summary>
        private Option<Views.AttachKindleView> _attachView;
        private Option<Views.BooksSelectionView> _booksSelectionView;
        /// <summary>
        /// The models shown in the selection window; HandleDownloadedCover updates their CoverPath,
        /// and None makes late cover events do nothing.
        /// </summary>
        private Option<List<BookViewModel>> _books;
        /// <summary>
        /// Set by ShowMainWindow; most UI refreshes go through MatchSome and do nothing while it is
        /// None.
        /// </summary>
        private Option<Views.MainView> _mainView;
        private Views.OptionsView optionsView;

        /// <summary>
        /// Last banner result and its fetch time; SetBanner reuses them while they are younger than
        /// timeToLiveBanners.
        /// </summary>
        private BannerData[] loadedBanners;
        private DateTime bannersLoadedDate;
        private readonly TimeSpan timeToLiveBanners = TimeSpan.FromHours(6);

        /// <summary>
        /// Windows to close on logout; TryCloseView removes a single one and LogoutAsync closes and
        /// clears them all.
        /// </summary>
        private readonly List<Views.ViewBase> _userViews;
        /// <summary>
        /// The latest message window from ShowMessageOnUserViews, closed by CloseErrorMessageView.
        /// </summary>
        private Option<MessageView> _errorMessageView;
        /// <summary>
        /// With mainViewMessageView and mainViewMessageText, this records a pending new-device
        /// prompt so ShowMainWindow can show it again on a new main window.
        /// </summary>
        private bool isMainViewMessageVisible;
        /// <summary>
        /// Set only when a main view existed to show the interruption notice; ShowMainWindow
        /// replays the notice when it is set.
        /// </summary>
        private bool _isUsbDetectionInterruptedMessageVisible;
        private Views.NewKindleView mainViewMessageView;
        private string mainViewMessageText;

        /// <summary>
        /// Created in Loaded with an hourly interval and disposed in Dispose.
        /// </summary>
        private Timer updateTimer;

        private readonly UsbCommon.IUsbHandler handler;
        private Views.LoginView loginView;
        private Views.StartView startView;
        private Views.UpdateView updateView;
        private Views.AboutView aboutView;
        private Views.NewKindleView confirmWindow;
        /// <summary>
        /// The flow all syncs, transfers and recycles go through; SetupSyncContext disposes the old
        /// one before storing a new one.
        /// </summary>
        private Option<SynchronizationFlow> _syncContext;

        /// <summary>
        /// Picks the icon size, routes the About window's update button to the host, and turns off
        /// timer-driven update checks.
        /// </summary>
        private bool IsMac => Xwt.Toolkit.CurrentEngine.Type == Xwt.ToolkitType.XamMac;

        /// <summary>
        /// Throws ArgumentNullException, named after the parameter, for any null dependency, then
        /// wires the handler, event hub and sync callbacks.
        /// </summary>
        public Controller(
            UsbCommon.IUsbHandler handler,
            Sync.ISyncManager sync,
            Sync.IConnectionFactory connectionFactory,
            Storage.IBooksStorage store,
            Db.IKindleDatabase db,
            Db.IDbSecurity security,
            Sync.IMobiTextLengthRetriever lengthRetriever,
            UsbCommon.IUIDispatcher dispatcher,
            UpdateChecker checker,
            Sync.IConnectionSettings connectionSettings,
            Sync.ICountryService countryService,
            Download.ICoverDownloadService coverDownloadService)
        {
            this.sync = sync ?? throw new ArgumentNullException($"{nameof(sync)}");
            this.store = store ?? throw new ArgumentNullException($"{nameof(store)}");
            this.db = db ?? throw new ArgumentNullException($"{nameof(db)}");
            this.security = security ?? throw new ArgumentNullException($"{nameof(security)}");
            this.lengthRetriever = lengthRetriever ?? throw new ArgumentNullException($"{nameof(lengthRetriever)}");
            _dispatcher = dispatcher ?? throw new ArgumentNullException($"{nameof(dispatcher)}");
            this.handler = handler ?? throw new ArgumentNullException($"{nameof(handler)}");
            this.checker = checker ?? throw new ArgumentNullException($"{nameof(checker)}");

            // Download progress is forwarded through UpdateDownloadProgress, which turns missing
            // values into zero before SetUpdateProgress stores them.
            this.checker.ProgressChanged += UpdateDownloadProgress;

            _userViews = new List<Views.ViewBase>();
            this._connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this._connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));
            this._countryService = countryService ?? throw new ArgumentNullException(nameof(countryService));
            this._coverDownloadService = coverDownloadService ?? throw new ArgumentNullException(nameof(coverDownloadService));

            // The client id comes from the stored app settings and is set before any of the
            // handlers below are attached.
            Ralmetra.Kindle.Reporting.Reporter.ClientId = db.App.ClientId;

            // Detection, disconnection and stop-attaching callbacks from the USB handler are the
            // entry points of the device flow.
            handler.OnKindleDetected += Handler_OnKindleDetected;
            handler.OnKindleDisconnected += Handler_OnKindleDisconnected;
            handler.OnKindleStopAttatching += Handler_OnKindleStopAttatching;
            // AskForKindleSerialId answers the handler with a task that completes once an id is
            // read from file, typed by the user, or refused.
            handler.AskForKindleId += this.AskForKindleSerialId;

            // An interruption event shows its notice on the main view through the UI dispatcher.
            EventsHub.EventsStream<UsbEvents.UsbDetectionInterrupted>()
                .Subscribe((UsbEvents.UsbDetectionInterrupted _) =>
                {
                    HandleUsbDetectionInterrupted();
                })
                .DisposeWith(_usbEventsSubscriptions);

            // A retry request hides the interruption notice and starts a manual sync.
            EventsHub.EventsStream<UsbEvents.RetryDeviceDetectionRequested>()
                .Subscribe(async (UsbEvents.RetryDeviceDetectionRequested _) =>
                {
                    await OnRetryDeviceDetectionRequested();
                })
                .DisposeWith(_usbEventsSubscriptions);

            // USB watching starts only for a stored user; otherwise a successful login starts it.
            if (db.User != null)
            {
                WatchUsb(true);
            }

            // Both images come from embedded resources; FavImage is passed to every view this
            // class creates.
            this.ErrorImage = Image.FromStream(Utils.GetEmbeddedImage("error.png"));
            // The Mac engine gets the 1024 icon and other engines the 32 icon.
            var favicon = IsMac ? "favicon1024.png" : "favicon32.png";
            this.FavImage = Image.FromStream(Utils.GetEmbeddedImage(favicon));

            // A context with no device exists from the start so sync can refresh account data
            // before a Kindle is found.
            this.SetupSyncContext(null);

            // Any account state response only triggers a refresh of the main view's info; its
            // content is not read here.
            this.sync.OnUnlimitedStateUpdate += this.Sync_OnUnlimitedStateUpdate;

            // Subscribed here, before the host can subscribe, so the notification handlers run
            // first when these events are raised.
            InitNotifications();

            // A culture change only closes the About window; ShowAboutWindow builds a new one the
            // next time.
            EventsHub.EventsStream<UiCultureChanged>()
                .Subscribe((UiCultureChanged _) =>
                {
                    this.HandleUiCultureChanged();
                });
        }

        /// <summary>
        /// The controller listens to its own public events so notifications follow exactly what the
        /// host is told.
        /// </summary>
        private void InitNotifications()
        {
            this.LogTrace("Controller InitNotifications");
            OnKindleSynchronizationStart += Notification_KindleSynchronizationStart;
            OnBookContentDownloadFailed += Notification_BookContentDownloadFailed;
            OnSynchronizationFinished += Notification_SynchronizationFinished;
            OnSynchronizationInterrupted += Notification_SynchronizationInterrupted;
            OnUserDataUpdated += Notification_UserDataUpdated;
        }

        private void HandleUiCultureChanged()
        {
            this.HideAboutWindow();
        }

        /// <summary>
        /// Null views are ignored; the view is removed from _userViews before Close, so the list
        /// drops it even when Close throws, and the exception is only logged at debug level.
        /// </summary>
        private void TryCloseView(ViewBase view)
        {
            view.SomeNotNull().MatchSome(v =>
            {
                try
                {
                    _userViews.Remove(v);
                    v.Close();
                }
                catch (Exception e)
                {
                    this.LogDebug($"{nameof(TryCloseView)} exception: {e}");
                }
            });
        }

        /// <summary>
        /// Runs the refresh on the UI thread with a null state.
        /// </summary>
        private void Sync_OnUnlimitedStateUpdate(AbstractUnlimitedResponse response)
        {
            this._dispatcher.RunOnUIThread(delegate
            {
                this._mainView.MatchSome(v =>
                {
                    v.UpdateInfo();
                });
            }, null);
        }

        /// <summary>
        /// A failure starting or stopping the watch is reported and passed to HandleError, which
        /// may silence it.
        /// </summary>
        private void WatchUsb(bool isOn)
        {
            try
            {
                if (isOn)
                {
                    this.LogTrace("Start watching usb");
                    this.handler.StartWatch();
                }
                else
                {
                    this.LogTrace("Stop watching usb");
                    this.handler.StopWatch();
                }
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(WatchUsb)} exception");
                HandleError(e);
            }
        }

        /// <summary>
        /// Only a disconnect of the device the current context holds, matched by Pid, disposes it;
        /// other devices are ignored. The context is still reset to None and store tasks cancelled
        /// in every case.
        /// </summary>
        private void Handler_OnKindleDisconnected(object sender, KindleEventArgs e)
        {
            try
            {
                // The new-device prompt is removed for every disconnect, whatever device it was
                // about.
                HideMainMessage();

                this._syncContext.MatchSome(c =>
                {
                    IMountedDevice mountedDevice = e.Info;
                    if (!c.IsAttached)
                    {
                        this.LogTrace($"Kindle disconnected: {mountedDevice}, no device currently connected");
                        return;
                    }

                    IMountedDevice current = c.CurrentDevice;
                    this.LogTrace($"Kindle disconnected: {mountedDevice}, current device: {current}");
                    if (current.Pid != mountedDevice.Pid)
                    {
                        return;
                    }

                    // Only a sync that was running raises OnSynchronizationInterrupted, which
                    // InitNotifications turns into the interrupted notification.
                    if (c.IsSyncInProgress)
                    {
                        OnSynchronizationInterrupted?.Invoke();
                    }
                    c.Dispose();
                });

                // Reset even when the Pid differed; a later sync then starts by detecting the
                // device again.
                this._syncContext = Option.None<SynchronizationFlow>();

                this.store.TryCancelTasks();

                // The main view receives the empty option so it stops pointing at the disposed
                // flow.
                _mainView.MatchSome(v => { v.SetSyncContext(this._syncContext); });
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(Handler_OnKindleDisconnected)} exception");
                HandleError(ex);
            }
        }

        /// <summary>
        /// Async void handler: every exception is caught below, reported and shown through
        /// HandleError.
        /// </summary>
        private async void Handler_OnKindleDetected(object sender, KindleEventArgs e)
        {
            try
            {
                // Any open message window is closed before deciding what to do with the new
                // device.
                MessageView.CloseMessage();

                // While the attach view is open, detection is driven by its Next button, so
                // automatic handling is skipped to avoid running two flows at once.
                if (_attachView.HasValue)
                {
                    this.LogTrace($"Kindle detected, but attach view is on - waiting for user action.");
                    return;
                }
                this.LogTrace($"Kindle detected, starting synchronization.");
                IMountedDevice currentDevice = e.Info;
                if (currentDevice is null)
                {
                    this.LogError("kindleInfo is null");
                    return;
                }

                this.LogTrace($"Kindle info: {currentDevice}");
                // With no stored user the login window opens with this device, and ShowLoginWindow
                // builds the sync context for it first.
                if (this.db.User == null)
                {
                    ShowLoginWindow(currentDevice.SomeNotNull<IMountedDevice>());
                    return;
                }

                // An account with no devices takes the first-Kindle dialog; a known serial syncs
                // at once only when auto-sync is on, otherwise it just gets a context; any other
                // serial asks for confirmation.
                if (!this.db.User.Devices.Any())
                {
                    ShowAddFirstKindleDialog(currentDevice, TextResources.AssignNewKindleConfirm);
                    return;
                }
                else if (this.db.User.Devices.Any(d => d.Serial == currentDevice.Pid))
                {
                    this.LogTrace("Device is already known.");
                    if (this.db.App.IsAutoSync)
                    {
                        // UpdateKindleFilesAsync builds a context for the device and runs a sync
                        // that is not marked manual.
                        await UpdateKindleFilesAsync(currentDevice);
                        return;
                    }

                    this.SetupSyncContext(currentDevice);
                    return;
                }

                this.LogTrace("Another than existing kindle detected");
                // show dialog
                confirmWindow?.Close();
                confirmWindow = new Views.NewKindleView(FavImage, currentDevice);

                // Added to _userViews so a logout closes it.
                this._userViews.Add(confirmWindow);

                // Yes captures this event's device and runs a manual sync through
                // UpdateKindleFilesAsync, whose own catch handles any failure.
                confirmWindow.YesClicked += async (a, b) =>
                {
                    this.LogTrace("Assigning new kindle to account, process synchronization");
                    this.HideMainMessage();
                    confirmWindow.Close();
                    await this.UpdateKindleFilesAsync(currentDevice, isManual: true);
                };

                confirmWindow.NoClicked += (a, b) =>
                {
                    this.LogTrace("Not assigning new kindle to account, stop synchronization");
                    confirmWindow.Close();
                };

                // Refreshed so the main view reflects the new device before the prompt is
                // attached.
                this._mainView.MatchSome(v => v.UpdateInfo());

                // The prompt is attached to the main view with no text and is also remembered for
                // replay by ShowMainWindow.
                ShowMainMessage(null, confirmWindow);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(Handler_OnKindleDetected)} exception");
                HandleError(ex);
            }
        }
        /// <summary>
        /// The pending id request; null when no request is waiting.
        /// </summary>
        private TaskCompletionSource<string> askingForKindleIdPromice { get; set; }

        /// <summary>
        /// The dialog of the pending request, if the id had to be typed.
        /// </summary>
        private Views.ProvideKindleIdView provideKindleIdView { get; set; }

        private string currentDeviceMountPoint { get; set; }

        /// <summary>
        /// Only one id request may be pending: a second caller gets the same task, so every waiter
        /// receives the same id or null.
        /// </summary>
        private Task<string> AskForKindleSerialId(IMountedDevice mountedDevice)
        {
            // Several callers can reach this while one request is open; the field check below
            // makes them share it.
            this.LogTrace($"Entering {nameof(AskForKindleSerialId)}");

            if (askingForKindleIdPromice != null)
            {
                this.LogTrace($"Another providing id process is in action, doing nothing here.");
                return askingForKindleIdPromice.Task;
            }
            provideKindleIdView?.Close();

            // Created before any dispatch so the dialog handlers and SetKindleId below find it
            // set.
            askingForKindleIdPromice = new TaskCompletionSource<string>();
            // Queued on the UI thread so the main view shows the waiting state.
            _dispatcher.RunOnUIThread(delegate
            {
                this._mainView.MatchSome(v => { v.UpdateInfo(); });
            }, null);

            // For example, a file id of 15 characters is filtered out and the user is asked
            // instead.
            var kindleIdOption = mountedDevice.TryReadKindleIdFromFile();
            // An id read from file is used only if it has exactly 16 characters; anything else
            // falls back to asking the user.
            return kindleIdOption
                .Filter(id => id.Length == UsbConstants.ExpectedKindleIdLength)
                .Match<Task<string>>(
                    (id) =>
                    {
                        // isFromFile avoids writing the id back to the file it was just read from.
                        this.SetKindleId(mountedDevice, id, isFromFile:true);
                        return Task.FromResult(id);
                    },
                    () =>
                    {
                        this.LogTrace($"Showing ProvideKindleIdView");
                        
                        _dispatcher.RunOnUIThread(delegate
                        {
                            // The dialog is built on the UI thread; a typed id goes to SetKindleId
                            // with isFromFile false, so it is saved to the device file.
                            provideKindleIdView = new Views.ProvideKindleIdView(this.FavImage);
                            provideKindleIdView.OnIdProvided += kindleId =>
                            {
                                this.SetKindleId(mountedDevice, kindleId, isFromFile: false);
                            };
                            // Closing the dialog without an id completes the request with null.
                            provideKindleIdView.OnClosed += this.SetNoKindleId;
                            provideKindleIdView.Show();
                        }, null);

                        // The task stays pending until SetKindleId or SetNoKindleId completes it,
                        // from the dialog, a stop-attaching event or logout.
                        return askingForKindleIdPromice.Task;
                    });
        }

        /// <summary>
        /// A stop-attaching event ends any pending request with a null id and closes its dialog.
        /// </summary>
        private void Handler_OnKindleStopAttatching(object sender, KindleEventArgs e)
        {
            this.SetNoKindleId();
        }

        /// <summary>
        /// Requires a pending request; completing the task and clearing the field first means
        /// closing the view afterwards cannot also complete it as null.
        /// </summary>
        private void SetKindleId(IMountedDevice mountedDevice, string kindleId, bool isFromFile = false)
        {
            // Logged at debug level so id problems can be traced.
            this.LogDebug("Got id=" + kindleId);
            if (askingForKindleIdPromice == null)
            {
                // Reached when the id arrives after the request was already completed or
                // cancelled.
                throw new ArgumentNullException("askingForKindleIdPromice is null");
            }

            // Only typed ids are written to the device; an id read from the file is not written
            // back.
            if (!isFromFile)
            {
                mountedDevice.SaveKindleIdToFile(kindleId);
            }
            // SetResult throws if the task is already complete, so each request is completed once.
            askingForKindleIdPromice.SetResult(kindleId);
            askingForKindleIdPromice = null;
            provideKindleIdView?.Close();
            provideKindleIdView = null;
        }

        /// <summary>
        /// Completes any pending request with null, meaning no id. The OnClosed handler is detached
        /// before Close so closing the view does not call this method again.
        /// </summary>
        private void SetNoKindleId()
        {
            // Safe to call with no pending request; the fields are still cleared and any dialog
            // closed.
            if (askingForKindleIdPromice != null)
            {
                this.LogTrace($"No kindle id provided");
                askingForKindleIdPromice.SetResult(null);
            }

            askingForKindleIdPromice = null;
            if (provideKindleIdView != null)
            {
                provideKindleIdView.OnClosed -= this.SetNoKindleId;
                provideKindleIdView.Close();
            }
            provideKindleIdView = null;
        }

        /// <summary>
        /// The notice replaces the new-device message on the main view; with no main view nothing
        /// is shown and the flag stays unchanged.
        /// </summary>
        private void HandleUsbDetectionInterrupted()
        {
            _dispatcher.RunOnUIThread(delegate
            {
                _mainView.MatchSome(x =>
                {
                    x.HideNewKindleMessage();
                    x.ShowUsbDetectionInterruptedMessage();
                    _isUsbDetectionInterruptedMessageVisible = true;
                });
            }, null);
        }

        /// <summary>
        /// The hide is queued on the UI thread and not awaited, so the sync starts without waiting
        /// for it.
        /// </summary>
        private async Task OnRetryDeviceDetectionRequested()
        {
            _dispatcher.RunOnUIThread(delegate
            {
                _mainView.MatchSome(x =>
                {
                    x.HideUsbDetectionInterruptedMessage();
                    _isUsbDetectionInterruptedMessageVisible = false;
                });
            }, null);

            await RunSynchronizationAsync(true);
        }

        /// <summary>
        /// Carries the current db.App.IsAutoStart value after the options window reports a change.
        /// </summary>
        public event Action<bool> OnChangedAutoStart;
        /// <summary>
        /// Carries the current db.App.IsAutoUpdate value after the options window reports a change.
        /// </summary>
        public event Action<bool> OnAutoUpdateChanged;

        /// <summary>
        /// Raised on the UI thread from the flow's start event.
        /// </summary>
        public event Action OnSynchronizationStart;
        public event Action OnKindleSynchronizationStart;

        public event Action OnLogout;
        public event Action OnLogin;
        /// <summary>
        /// Raised on the UI thread with the flow's final state, and not raised when no user is
        /// stored.
        /// </summary>
        public event Action<SyncFlowState> OnSynchronizationFinished;

        /// <summary>
        /// Raised from the disconnect handler when the removed device had a sync running.
        /// </summary>
        public event Action OnSynchronizationInterrupted;
        public event Action<BookMeta, Db.KindleDevice> OnBookContentDownloaded;
        /// <summary>
        /// The string is a user-facing message from ResolveErrorMessage; cancelled downloads are
        /// not reported.
        /// </summary>
        public event Action<BookMeta, Db.KindleDevice, string> OnBookContentDownloadFailed;

        /// <summary>
        /// Raised with the account-updated text after a manual sync ends in UserDataUpdated.
        /// </summary>
        public event Action<string> OnUserDataUpdated;
        /// <summary>
        /// Takes a title, a text and a flag that is true for error, interruption and book failure
        /// notifications.
        /// </summary>
        public event Func<string, string, bool, Task> OnShowNotification;

        /// <summary>
        /// Raised right after the installer is started.
        /// </summary>
        public event Action OnExitRequested;
        /// <summary>
        /// Raised by the About window's update button on Mac instead of the built-in check.
        /// </summary>
        public event Action OnUpdateRequested;

        /// <summary>
        /// A given device gets its sync context before login, so a later sync after login can use
        /// it.
        /// </summary>
        public void ShowLoginWindow(Option<IMountedDevice> kindle)
        {
            this.LogTrace("Showing login window");
            kindle.MatchSome(this.SetupSyncContext);

            // Only one login window exists at a time.
            loginView?.Close();

            loginView = new Views.LoginView(sync, FavImage);
            loginView.OnError += View_OnError;
            loginView.OnLoginSucceded += this.LoginView_OnLoginSucceded;

            // Shown with the base address from the stored app settings.
            loginView.ShowLoginWindow(db.App.BaseAddress);

            // The start window is closed after the login window is up.
            if (this.startView != null)
            {
                this.startView.Close();
                this.startView = null;
            }
        }

        /// <summary>
        /// The "have subscription" choice leads to ShowMainWindow, which opens login instead when
        /// no user is stored.
        /// </summary>
        public void ShowStartWindow()
        {
            this.LogTrace("Showing start window");
            this.loginView?.Close();
            startView?.Close();
            startView = new Views.StartView(this.FavImage);
            startView.OnHaveSubscriptionClicked += this.ShowMainWindow;
            startView.Show(_countryService, db);
        }

        /// <summary>
        /// Needs a stored user; errors are reported and shown through HandleError.
        /// </summary>
        public async Task Synchronize(bool isManualStart = false)
        {
            if (db.User == null)
            {
                this.LogWarning("call to synchronize when user is not logged in");
                return;
            }

            // With no context and no manual request this only logs in again; the sync itself is
            // then started by other handlers.
            try
            {
                if (_syncContext.HasValue || isManualStart)
                {
                    await RunSynchronizationAsync(isManualStart);
                    return;
                }

                // Logs in again with the stored credentials.
                await sync.LoginAsync(db.User.Login, db.User.Password);
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(Synchronize)} exception");
                HandleError(e);
            }
        }

        /// <summary>
        /// With skipStartView the login window opens next instead of the start window.
        /// </summary>
        public async Task LogoutAsync(bool skipStartView = false)
        {
            try
            {
                // Guards against logging out twice; the flag is cleared in finally so a failed
                // logout can be tried again.
                if (this._isLoggingOut)
                {
                    this.LogTrace($"Already logging out, return");
                    return;
                }
                _isLoggingOut = true;

                // The main and selection windows close before any data is cleared.
                _mainView.MatchSome(v => { v.Close(); });

                this.CloseBooksSelectionView();
                
                this.LogTrace($"Logging out, clearing user data");
                // User data is cleared and saved before the sync is stopped, so the user id sent
                // to logs is already the anonymous or new one.
                await db.LogoutAsync();

                await db.SaveAsync();
                Ralmetra.Kindle.Utils.Client.Extensions.LogExtensions.SetUserId(Db.DbExtension.GetUserLoginOrAnonymous(db));

                await _syncContext.MatchSomeAsync(async c =>
                {
                    this.LogTrace($"stopping current sync on logout");
                    // Dispose happens before waiting so the running sync is asked to stop instead
                    // of being waited out in full.
                    c.Dispose();

                    store?.TryCancelTasks();
                    await c.WaitForSyncToEnd();
                    this.LogTrace($"current sync stopped");
                });

                // The context is cleared only after the sync has ended, so no running flow keeps
                // using the store.
                this._syncContext = Option.None<SynchronizationFlow>();
                this.LogTrace($"Logging out, clearing store");
                // Stored books are cleared once no sync is running.
                await store.ClearAsync();
                // USB watching stops with the session and starts again after a successful login.
                WatchUsb(false);

                OnLogout?.Invoke();
                // Any pending id request ends with null so its waiters are released.
                this.SetNoKindleId();

                if (this.startView != null)
                {
                    this.startView.Close();
                    this.startView = null;
                }

                // The device-not-activated path in ShowMainWindow passes skipStartView so the user
                // lands on login directly.
                if (!skipStartView)
                {
                    this.startView = new Views.StartView(this.FavImage);
                    this.startView.OnHaveSubscriptionClicked += this.ShowMainWindow;

                    this.startView.Show(_countryService, db);
                    this.loginView?.Close();
                }
                else
                {
                    this.ShowLoginWindow(Option.None<IMountedDevice>());
                }

                // Each close has its own try so one failing view does not leave the others open.
                foreach (var view in this._userViews)
                {
                    try
                    {
                        view?.Close();
                    }
                    catch (Exception e)
                    {
                        this.LogDebug($"{nameof(LogoutAsync)} exception: {e}");
                    }
                }
                // startView and loginView are not in this list and are handled separately above.
                this._userViews.Clear();
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(LogoutAsync)} exception");
                HandleError(ex);
            }
            finally
            {
                _isLoggingOut = false;
            }
        }

        /// <summary>
        /// isSilent only suppresses the windows; detection, the account refresh and the update
        /// timer still run.
        /// </summary>
        public async Task Loaded(bool isSilent)
        {
            try
            {
                if (db.User == null)
                {
                    if (!isSilent)
                    {
                        startView = new Views.StartView(FavImage);
                        startView.OnHaveSubscriptionClicked += this.ShowMainWindow;
                        startView.Show(_countryService, db);
                    }

                    // The first-launch flag is changed in memory here and saved by a later
                    // SaveAsync.
                    db.App.IsFirstLaunch = false;
                }
                else
                {
                    // Missing covers are queued in the background before anything is shown.
                    DownloadMissingCovers();

                    // Id requests are enabled before the detection below, so it can ask for an id
                    // through AskForKindleSerialId.
                    handler.SetIsAskForId(true);
                    if (!isSilent)
                    {
                        ShowMainWindow();
                    }

                    // Only a Detected result gets a device context; any other status keeps the
                    // device-less context from the constructor.
                    var kindleResult = await handler.TryDetectKindle();

                    kindleResult
                        .Filter(k => k.Status == KindleDetectStatus.Detected)
                        .MatchSome(k => SetupSyncContext(k.Device));

                    if (sync != null)
                    {
                        // Account info is refreshed at most once per 24 hours after the last
                        // successful sync; for example, a sync 5 hours ago skips it.
                        if (db.App.LastSyncDate.HasValue && DateTime.Now - db.App.LastSyncDate.Value < TimeSpan.FromHours(24))
                        {
                            this.LogTrace("Not updating unlimited info on app loaded, too soon");
                        }
                        else
                        {
                            await sync.TryUpdateUnlimitedInfo();
                        }
                    }
                }

                // Hourly timer; UpdateTimer_Elapsed itself limits real checks to one a day.
                this.updateTimer = new Timer(TimeSpan.FromHours(1).TotalMilliseconds);
                // AutoReset makes the timer fire every hour until it is disposed.
                this.updateTimer.AutoReset = true;
                this.updateTimer.Elapsed += UpdateTimer_Elapsed;
                this.updateTimer.Start();

                if (db.App.IsAutoUpdate)
                {
                    // Passing this as sender lets UpdateTimer_Elapsed skip the one-day limit for
                    // this first check.
                    UpdateTimer_Elapsed(this, null); // check build instantly
                }
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(Loaded)} exception");
            }
        }

        /// <summary>
        /// Queues a download for every available book with a remote cover URL and no stored cover.
        /// </summary>
        private void DownloadMissingCovers()
        {
            // The scan is wrapped in an observable and subscribed without awaiting, so Loaded does
            // not wait for it.
            ObservableFactory.CreateSingle(() =>
            {
                var books = GetAvailableBooks()
                    .Where(x => !string.IsNullOrWhiteSpace(x.RemoteCoverUrl));

                // Each missing cover gets a growing delay (0, 1, 2...) so downloads are spaced out
                // instead of all starting at once.
                var delay = 0;
                foreach (var book in books)
                {
                    // For example, with three books of which the first has a stored cover, the
                    // other two are queued with delays 0 and 1.
                    if (!this.store.CoverIsStored(book.Id))
                    {
                        this._coverDownloadService.Enqueue(book, delay);
                        delay++;
                    }
                }

                // Unit.Default is returned because only the side effect matters.
                return Unit.Default;
            })
            .RunInTask()
            .Subscribe();
        }

        /// <summary>
        /// Any previous options window is closed so only one is open.
        /// </summary>
        public void ShowSettingsWindow()
        {
            optionsView?.Close();
            optionsView = new Views.OptionsView(FavImage);
            this._userViews.Add(optionsView);

            // Logging out from options runs the full LogoutAsync with the start window.
            optionsView.OnLogoutClicked += async () => { await LogoutAsync(); };
            optionsView.OnAutoStartChanged += () => { OnChangedAutoStart?.Invoke(this.db.App.IsAutoStart); };
            optionsView.OnAutoUpdateChanged += () => { OnAutoUpdateChanged?.Invoke(this.db.App.IsAutoUpdate); };
            // Every option change is saved at once.
            optionsView.OnOptionChanged += async () => { await db.SaveAsync(); };
            optionsView.Show(db);
        }

        /// <summary>
        /// The previous About window is closed before a new one opens.
        /// </summary>
        public void ShowAboutWindow()
        {
            this.HideAboutWindow();
            this.aboutView = new Views.AboutView(FavImage);

            // On Mac the update button is left to the host; elsewhere it runs the built-in check.
            if (this.IsMac)
            {
                this.aboutView.UpdateBtnClick += OnUpdateRequested;
            }
            else
            {
                this.aboutView.UpdateBtnClick += this.RequestUpdateCheck;
            }
            this.aboutView.Show(this._countryService);
        }

        /// <summary>
        /// The field is cleared so the next call does not close an old window again.
        /// </summary>
        private void HideAboutWindow()
        {
            this.TryCloseView(this.aboutView);
            this.aboutView = null;
        }

        /// <summary>
        /// A manual request always shows the update window; an automatic one only runs the server
        /// check.
        /// </summary>
        public async Task CheckUpdate(bool isManual)
        {
            // A check already in progress or an update already downloaded that is newer than this
            // build starts no new check; a manual request only shows the window.
            if (db.Update != null && db.Update.InProgress)
            {
                if (isManual)
                {
                    ShowUpdateView();
                }
                return;
            }

            // The current build version comes from AppResources.Version; Version.Parse throws if
            // it is not a version string.
            var currentVersion = System.Version.Parse(AppResources.Version);
            // For example, a downloaded 2.1 against a current 2.0 starts no check, while a
            // downloaded 1.9 does.
            if (db.Update?.DownloadedVersion != null && db.Update.DownloadedVersion > currentVersion)
            {
                if (isManual)
                {
                    ShowUpdateView();
                }
                return;
            }
            else
            {
                if (isManual)
                {
                    ShowUpdateView();
                }

                // Set before the server call; CheckUpdateOnServer clears it when no result came
                // back, and UpdateChecked clears it otherwise.
                this.db.Update.InProgress = true;
                await CheckUpdateOnServer(isManual);
            }
        }

        /// <summary>
        /// The old window is closed and disposed before a new one is bound to the start and cancel
        /// actions.
        /// </summary>
        public void ShowUpdateView()
        {
            this.updateView?.Close();
            this.updateView?.Dispose();

            this.updateView = new Views.UpdateView(FavImage);
            this.updateView.StartUpdateBtnClick += StartUpdateBtnClick;
            this.updateView.CancelUpdateBtnClick += CancelUpdateBtnClick;

            this.updateView.Show(this.db.Update);
        }

        /// <summary>
        /// Automatic installs wait for a running sync and then for ten idle minutes with the main
        /// window closed, and check the auto-update option again before installing, since it may
        /// have been turned off meanwhile.
        /// </summary>
        public async void UpdateChecked(System.Version newVersion, bool isManual)
        {
            // The check is over, so the in-progress flag is cleared and the check time recorded
            // whatever the result.
            this.db.Update.InProgress = false;
            this.db.Update.UpdateCheckedDate = DateTime.Now;

            // Null means the server offered nothing newer, so no version is kept.
            if (newVersion == null)
            {
                this.db.Update.NoUpdate = true;
                this.db.Update.DownloadedVersionString = null;
            }
            else
            {
                this.db.Update.NoUpdate = false;
                this.db.Update.DownloadedVersionString = newVersion.ToString();
            }

            // The result is saved before any waiting, so it survives if the app closes meanwhile.
            await this.db.SaveAsync();

            if (isManual)
            {
                // The update window is shown again with the new state.
                updateView.Show(db.Update);
            }
            else
            {
                if (newVersion == null)
                {
                    return;
                }

                // Automatic installs first wait for a running sync to end.
                await WaitForCurrentSyncToEnd();
                await WaitFromLastUserInteraction(TimeSpan.FromMinutes(10));

                if (!db.App.IsAutoUpdate)
                {
                    this.LogTrace("Autoupdate is off, not installing update.");
                    return;
                }

                // The update record is reset and saved before StartUpdate, because StartUpdate
                // asks the host to exit.
                this.db.Update.Reset();
                await this.db.SaveAsync();
                StartUpdate();
            }
        }

        /// <summary>
        /// The values are also kept in db.Update, so a reopened update window shows the current
        /// progress.
        /// </summary>
        public void SetUpdateProgress(long loadedBytes, long totalBytes, double percent)
        {
            this.updateView?.SetProgress(loadedBytes, totalBytes, percent);
            this.db.Update.DownloadedBytes = loadedBytes;
            this.db.Update.TotalBytes = totalBytes;
            this.db.Update.Percent = percent;
        }

        /// <summary>
        /// Async void: it replaces any main window, replays pending notices, refreshes account data
        /// and loads banners.
        /// </summary>
        public async void ShowMainWindow()
        {
            db.App.IsFirstLaunch = false;
            // Any message window left from an earlier attempt is closed.
            CloseErrorMessageView();

            if (this.db.User != null)
            {
                // The existing main window is closed and replaced with a new one.
                _mainView.MatchSome(v => { v.Close(); });

                // The new window receives the current context option, which may be None or a
                // device-less flow.
                var mainViewLocal = new Views.MainView(db, _syncContext, FavImage);
                this._userViews.Add(mainViewLocal);

                // The window's sync button starts a manual sync.
                mainViewLocal.StartSync += async () => { await RunSynchronizationAsync(true); };

                mainViewLocal.ShowSettingsWindow += this.ShowSettingsWindow;

                mainViewLocal.Show();

                // Stored before the first await below, so callers that continue after this method
                // yields see the new window.
                this._mainView = mainViewLocal.Some();

                // A pending new-device prompt has priority over the interruption notice.
                if (isMainViewMessageVisible)
                {
                    ShowMainMessage(mainViewMessageText, mainViewMessageView);
                }
                else if (_isUsbDetectionInterruptedMessageVisible)
                {
                    HandleUsbDetectionInterrupted();
                }

                // The invalid-device error is only recorded here and handled after the try, so
                // logout runs outside the catch.
                var errorCode = 0;
                try
                {
                    // For example, a last sync 30 hours ago triggers a refresh, while one 3 hours
                    // ago skips it.
                    if (db.App.LastSyncDate.HasValue && DateTime.Now - db.App.LastSyncDate.Value < TimeSpan.FromHours(24))
                    {
                        this.LogTrace("Not updating unlimited info - too soon");
                    }
                    else if (await sync.TryUpdateUnlimitedInfo() != null)
                    {
                        this._mainView.MatchSome(v => { v.UpdateInfo(); });
                    }
                }
                catch (ProtocolException e) when (e.Error == Ralmetra.Core.Comm.Enums.Errors.ERR_DEVICE_NOT_ACTIVATED)
                {
                    // Recorded instead of handled so the logout below runs outside the catch.
                    errorCode = (int)Ralmetra.Core.Comm.Enums.Errors.ERR_DEVICE_NOT_ACTIVATED;
                }
                catch (Exception ex)
                {
                    // Any other refresh failure is shown on the new main window.
                    var msg = ResolveErrorMessage(ex);
                    ShowMainViewError(msg);
                }

                if (errorCode == (int)Ralmetra.Core.Comm.Enums.Errors.ERR_DEVICE_NOT_ACTIVATED)
                {
                    // The device is no longer valid for this account, so the user is logged out
                    // and sent straight to login.
                    await LogoutAsync(skipStartView:true);
                    return;
                }

                // Banners are loaded after the account refresh and errors inside SetBanner are
                // only logged.
                await SetBanner();
            }
            else
            {
                // With no stored user the login window opens without a device.
                ShowLoginWindow(Option.None<IMountedDevice>());
            }
        }

        /// <summary>
        /// Close and Dispose failures are ignored; the field is cleared in every case.
        /// </summary>
        private void CloseErrorMessageView()
        {
            _errorMessageView.MatchSome(view =>
            {
                try
                {
                    view.Close();
                    view.Dispose();
                }
                catch (Exception)
                {
                    // ignore
                }
            });
            _errorMessageView = Option.None<MessageView>();
        }

        /// <summary>
        /// Waits for a running sync before the installer starts and the host exits.
        /// </summary>
        public async void StartUpdateBtnClick()
        {
            await WaitForCurrentSyncToEnd();

            // The update record is reset and saved before the app is asked to exit.
            this.db.Update.Reset();
            await this.db.SaveAsync();
            this.StartUpdate();
        }

        /// <summary>
        /// The download is stopped and all progress fields are reset; clearing UpdateCheckedDate
        /// lets the next timer tick check again.
        /// </summary>
        public async void CancelUpdateBtnClick()
        {
            this.CancelUpdate();
            this.db.Update.DownloadedBytes = 0;
            this.db.Update.DownloadedVersionString = null;
            this.db.Update.InProgress = false;
            this.db.Update.Percent = 0.0;
            this.db.Update.TotalBytes = 0;
            this.db.Update.UpdateCheckedDate = null;
            await this.db.SaveAsync();
        }

        /// <summary>
        /// Disposes the login window, then sets the log user id, starts USB watching and opens the
        /// empty selection window.
        /// </summary>
        private void LoginView_OnLoginSucceded(Views.LoginView view, string login)
        {
            view.Dispose();
            startView?.Close();

            try
            {
                Ralmetra.Kindle.Utils.Client.Extensions.LogExtensions.SetUserId(Db.DbExtension.GetUserLoginOrAnonymous(db));
                WatchUsb(true);

                // Setting LastSyncDate to now makes Loaded and ShowMainWindow skip the account
                // refresh for the next 24 hours.
                db.App.LastSyncDate = DateTime.Now;
                this.db.SaveAsync();

                // The empty selection window comes first; its Next button opens the attach wizard.
                var emptySelectionView = new Views.EmptyBooksSelectionView(FavImage);
                _userViews.Add(emptySelectionView);

                this.LogTrace("empty selection view is showing");
                emptySelectionView.OnOptionChanged += async () => { await db.SaveAsync(); };
                emptySelectionView.OnNextClicked += () =>
                {
                    // Any older attach window is closed before a new one is created.
                    _attachView.MatchSome(v => { v.Close(); });

                    this.LogTrace("attach view is showing");
                    _attachView = new Views.AttachKindleView(FavImage).Some();
                    _attachView.MatchSome(v => { this._userViews.Add(v); });

                    // Id requests are off while the attach window is open;
                    // TryDetectKindleOnAttatchView turns them on only around its own detection.
                    handler.SetIsAskForId(false);
                    _attachView.MatchSome(attachView =>
                    {
                        attachView.OnNextClicked += TryDetectKindleOnAttatchView;
                        // Cancel turns id requests back on and goes to the main window.
                        attachView.OnCancelClicked += () =>
                        {
                            this.CloseErrorMessageView();

                            handler.SetIsAskForId(true);

                            // The main window is shown only if the attach window is still
                            // recorded, so a second cancel does nothing.
                            _attachView.MatchSome(v =>
                            {
                                this.ShowMainWindow();
                                _attachView = Option.None<Views.AttachKindleView>();
                            });
                        };

                        attachView.Show();
                    });
                };

                emptySelectionView.Show(db.App.BaseAddress);
                // The host is told of the login after the first window is shown.
                OnLogin?.Invoke();
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(LoginView_OnLoginSucceded)} exception");
                HandleError(ex);
            }
        }

        /// <summary>
        /// Runs when the attach window's Next is clicked; each detection status has its own message
        /// or flow.
        /// </summary>
        private async void TryDetectKindleOnAttatchView()
        {
            this.LogTrace("Attatch view Next clicked");

            // A message left from an earlier attempt is closed before trying again.
            this.CloseErrorMessageView();

            handler.SetIsAskForId(true);
            // This flow syncs the Kindle itself below, so the detection raises no detected event
            // (queued on the loop, it would run after the attach view is closed).
            var detectResult = await handler.TryDetectKindle(cancelSync: true);
            // Id requests are turned off again right after detection; only the Detected case turns
            // them back on.
            handler.SetIsAskForId(false);

            await detectResult.MatchSomeAsync(async info =>
            {
                switch (info.Status)
                {
                    // The attach window stays open so the user can attach the device and click
                    // Next again.
                    case KindleDetectStatus.NotDetected:
                        ShowMessageOnUserViews(TextResources.NoKindleDetected);
                        return;

                    case KindleDetectStatus.NoPermissionOrServiceNotAvailable:
                        ShowMessageOnUserViews(TextResources.DetectKindlePermissionErrorMessage);
                        return;

                    case KindleDetectStatus.Detected:
                        // The context is set before the attach window closes, so the manual sync
                        // below targets this device.
                        handler.SetIsAskForId(true);
                        SetupSyncContext(info.Device);

                        this._attachView.MatchSome(v => { v.Close(); });
                        this._attachView = Option.None<Views.AttachKindleView>();

                        ShowMainWindow();
                        HideMainMessage();
                        await RunSynchronizationAsync(true);
                        break;

                    // The attach window closes and the main window shows the interruption notice;
                    // HideMainMessage runs first and the notice is queued after it.
                    case KindleDetectStatus.AnotherAppIsReadingUsb:
                        this._attachView.MatchSome(v => { v.Close(); });
                        this._attachView = Option.None<Views.AttachKindleView>();

                        ShowMainWindow();
                        HideMainMessage();
                        HandleUsbDetectionInterrupted();
                        break;
                    // Other statuses, such as ManualIdNotProvided, leave the attach window open
                    // with no message.
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// A null device makes a device-less flow, which can still refresh account data.
        /// </summary>
        private void SetupSyncContext(IMountedDevice mountedDevice)
        {
            this.LogTrace($"Setting up sync context with {mountedDevice ?? ((object)"No device")}");
            // The old flow is disposed before the new one replaces it, so only one flow is active.
            _syncContext.MatchSome(s =>
            {
                s.Dispose();
            });

            // Each flow gets the same db, sync manager, store and length retriever; only the
            // device differs.
            var syncContext = new SynchronizationFlow(db, sync, store, lengthRetriever, mountedDevice);
            syncContext.OnSynchronizationStart += SyncContext_OnSynchronizationStart;
            syncContext.OnKindleSynchronizationStart += SyncContext_OnKindleSynchronizationStart;
            syncContext.OnSynchronizationFinished += SyncContext_OnSynchronizationFinished;
            syncContext.OnBookContentDownloaded += SyncContext_OnBookContentDownloaded;
            syncContext.OnBookContentDownloadFailed += SyncContext_OnBookContentDownloadFailed;
            _syncContext = syncContext.Some();

            // The main view is pointed at the new flow.
            _mainView.MatchSome(v => { v.SetSyncContext(_syncContext); });
        }

        /// <summary>
        /// Errors from setting up or running the sync are reported and shown through HandleError.
        /// </summary>
        private async Task UpdateKindleFilesAsync(IMountedDevice mountedDevice, bool isManual = false)
        {
            try
            {
                this.LogTrace($"Updating kindle files for kindle id={mountedDevice.Pid}");
                this.SetupSyncContext(mountedDevice);
                await RunSynchronizationAsync(isManual);
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(UpdateKindleFilesAsync)} exception");
                this.HandleError(e);
            }
        }

        /// <summary>
        /// The host's start handlers run on the UI thread before the main view refreshes its sync
        /// state.
        /// </summary>
        private void SyncContext_OnSynchronizationStart()
        {
            _dispatcher.RunOnUIThread(delegate
            {
                // SomeNotNull makes the call do nothing when no handler is attached.
                Option<Action> onSyncStart = OnSynchronizationStart.SomeNotNull<Action>();
                onSyncStart.MatchSome((Action oss) =>
                {
                    oss();
                });
                _mainView.MatchSome(v =>
                {
                    v.SetSyncContext(_syncContext);
                });
            }, null);
        }

        /// <summary>
        /// Same pattern as the start forwarder, for the device phase of the sync.
        /// </summary>
        private void SyncContext_OnKindleSynchronizationStart()
        {
            _dispatcher.RunOnUIThread(delegate
            {
                Option<Action> onKindleSynchronizationStart = OnKindleSynchronizationStart.SomeNotNull<Action>();
                onKindleSynchronizationStart.MatchSome(delegate (Action okss)
                {
                    okss();
                });
                _mainView.MatchSome(v =>
                {
                    v.SetSyncContext(_syncContext);
                });
            }, null);
        }

        /// <summary>
        /// A finish that comes after logout is dropped: no event, no save and no view refresh.
        /// </summary>
        private void SyncContext_OnSynchronizationFinished(SyncFlowState state)
        {
            if (db?.User == null)
            {
                return;
            }

            _dispatcher.RunOnUIThread(delegate
            {
                Option<Action<SyncFlowState>> onSynchronizationFinished = OnSynchronizationFinished.SomeNotNull<Action<SyncFlowState>>();
                onSynchronizationFinished.MatchSome(delegate (Action<SyncFlowState> osf)
                {
                    osf(state);
                });
                // Only Finished and UserDataUpdated move LastSyncDate, so failed runs do not delay
                // the next account refresh.
                if (state == SyncFlowState.Finished || state == SyncFlowState.UserDataUpdated)
                {
                    this.db.App.LastSyncDate = DateTime.Now;
                    this.db.SaveAsync();
                }
                _mainView.MatchSome(v =>
                {
                    v.SetSyncContext(_syncContext);
                    v.UpdateInfo();
                });
            }, null);
        }

        /// <summary>
        /// Failures from a cancelled sync are dropped without a message.
        /// </summary>
        private void SyncContext_OnBookContentDownloadFailed(BookMeta book, Db.KindleDevice device, Exception error)
        {
            if (error is SyncCanceledException)
            {
                return;
            }

            _dispatcher.RunOnUIThread(_ =>
            {
                // The message is resolved on the UI thread, just before the event is raised there.
                var msg = ResolveErrorMessage(error);
                OnBookContentDownloadFailed.SomeNotNull()
                    .MatchSome(obcdf =>
                    {
                        obcdf(book, device, msg);
                    });
            }, null);
        }

        /// <summary>
        /// Forwards a finished book download to the host on the UI thread.
        /// </summary>
        private void SyncContext_OnBookContentDownloaded(BookMeta book, Db.KindleDevice device)
        {
            _dispatcher.RunOnUIThread(delegate
            {
                OnBookContentDownloaded?.Invoke(book, device);
            }, null);
        }

        /// <summary>
        /// Steps: skip while the selection window is loading, detect the device if needed, wait for
        /// a running sync, run SyncAsync, then act on the resulting state.
        /// </summary>
        private async Task RunSynchronizationAsync(bool isStartedManualy = false)
        {
            this.LogTrace($"Synchronization requested, isManualy={isStartedManualy}");

            // Wait(0) only probes the event without blocking; it is reset while the book selection
            // window is being prepared, so a sync request arriving then just refreshes the main
            // view instead of starting a second pass.
            if (!_loadingBookSelectionSync.Wait(0))
            {
                this.LogTrace("Loading book selection is in progress. No need to resync");
                _mainView.MatchSome(x => { x.SetSyncContext(_syncContext); });
                return;
            }

            // Stays NotDetected unless detection below reports a failure-like status.
            KindleDetectStatus status = KindleDetectStatus.NotDetected;

            // detect device, if not attatched
            if (!_syncContext.Map(c => c.IsAttached).ValueOr(false))
            {
                var kindleDetectResult = await this.handler.TryDetectKindle(false, false);

                // Detection may have shown messages, so they are closed and the main view
                // refreshed.
                MessageView.CloseMessage();
                _mainView.MatchSome(v => v.UpdateInfo());

                // Only failure-like outcomes are remembered in status; Success and Cancelled leave
                // it at Failure, and it is used later only when the device is still not attached
                // after a manual sync.
                kindleDetectResult
                    .Filter(d => d.Status != KindleDetectStatus.Detected && d.Status != KindleDetectStatus.ManualIdNotProvided)
                    .MatchSome(d => status = d.Status);
                // A context with no device is still created so that SyncAsync can refresh account
                // data without a Kindle.
                _syncContext.MatchNone(() => this.SetupSyncContext(null));
            }

            // An old error is hidden before the new run.
            this._mainView.MatchSome(v => v.HideErrorMessage());
            // A sync already running ends before this one starts.
            await WaitForCurrentSyncToEnd();

            if (!_syncContext.HasValue)
            {
                this.LogTrace("Device disconnected, cancel sync");
                return;
            }
            // SyncAsync runs on a pool thread so device IO does not block the UI. ValueOrFailure
            // cannot throw here because _syncContext was checked to have a value just above, but
            // it can still become None during the await.
            var syncState = (await _syncContext.MapAsync(async c => (await Task.Run(() => c.SyncAsync())).SomeNotNull())).ValueOrFailure();
            this.LogTrace($"sync state={syncState}, can continue={_syncContext.HasValue}");
            // A disconnect during SyncAsync sets _syncContext to None; the result is dropped then,
            // so no dialog is shown for a device that is gone.
            if (!_syncContext.HasValue)
            {
                return;
            }

            // syncState holds either a state, handled by HandleState, or an error text shown on
            // the main view.
            await _syncContext.MatchAsync(async c =>
            {
                await syncState.MatchAsync(
                    state => HandleState(c, state),
                    error => ShowMainViewError(error));
            },
            () =>
            {
                this.LogTrace("Device disconnected, cancel sync");
            });

            // Local function that sees isStartedManualy and the detection status of this run.
            async Task HandleState(SynchronizationFlow c, SyncFlowState state)
            {
                switch (state)
                {
                    case SyncFlowState.NetworkError:
                        ShowMainViewNetworkError();
                        break;
                    case SyncFlowState.LoginRequired:
                        // A missing device is only logged and the login window opens anyway.
                        if (!c.IsAttached)
                        {
                            this.LogDebug("Device must be mounted here");
                        }
                        // The current device, if any, goes to the login window, which sets up its
                        // context again.
                        ShowLoginWindow(c.CurrentDevice.SomeNotNull<IMountedDevice>());
                        break;
                    case SyncFlowState.BookSelectionRequired:
                        await ShowBookSelection();
                        break;
                    case SyncFlowState.IOError:
                    case SyncFlowState.SyncError:
                        // The resource key is the state's name, so IOError and SyncError each get
                        // their own text.
                        var msg = Ralmetra.Kindle.Resources.Errors.ResourceManager.GetString(state.ToString(), Ralmetra.Kindle.Resources.Errors.Culture);
                        ShowError(msg);
                        break;
                    case SyncFlowState.Finished:
                        // A finished sync refreshes account info.
                        await sync.TryUpdateUnlimitedInfo();
                        break;
                    case SyncFlowState.UserDataUpdated:
                        // For example, a manual sync on a plan with MaxKindleCount 2 and no device
                        // attached, with NotDetected status, asks the user to attach one;
                        // automatic syncs show no such message.
                        if (isStartedManualy && (db.User.Unlimited.MaxKindleCount > 0))
                        {
                            if (!c.IsAttached && status == KindleDetectStatus.NotDetected)
                            {
                                this.ShowMessageOnUserViews(TextResources.PleaseAttatchKindle);
                            }

                            if (!c.IsAttached && status == KindleDetectStatus.NoPermissionOrServiceNotAvailable)
                            {
                                this.ShowMessageOnUserViews(TextResources.DetectKindlePermissionErrorMessage);
                            }
                        }

                        // Saved here as well, so the time is stored before the host is notified.
                        db.App.LastSyncDate = DateTime.Now;
                        await db.SaveAsync();

                        // Only manual syncs announce the account update.
                        if (isStartedManualy)
                        {
                            this.OnUserDataUpdated?.Invoke(TextResources.AbonamentStateUpdated);
                        }

                        // update maybe no kindles left
                        this._mainView.MatchSome(v => v.UpdateInfo());

                        break;
                    case SyncFlowState.UnlDeviceLimitReached:
                        {
                            // A plan that allows zero Kindles gets the plan-not-for-Kindle message
                            // instead of a recycle offer.
                            if (db.User.Unlimited.MaxKindleCount == 0)
                            {
                                var msgNoPlan = TextResources.PacketNotForKindle;
                                this.ShowError(msgNoPlan);

                                return;
                            }

                            // The resource format takes the plan name and the remaining recycle
                            // count.
                            var msgFormat = Ralmetra.Kindle.Resources.Errors.ResourceManager.GetString(state.ToString(),
                                Ralmetra.Kindle.Resources.Errors.Culture);
                            // For example, a plan with 2 recycles left fills those two values into
                            // the recycle offer.
                            var unlimitedMsg = string.Format(msgFormat, db.User.Unlimited.PacketName,
                                db.User.Unlimited.RecyclesLeft);

                            // With no recycles left the recycle dialog would be pointless, so the
                            // message is swapped for the no-devices text and the click handlers on
                            // the main view are cleared.
                            if (db.User.Unlimited.RecyclesLeft == 0)
                            {
                                unlimitedMsg = string.Format(Ralmetra.Kindle.Resources.Errors.UnlNoDevicesLeft,
                                    db.User.Unlimited.PacketName);

                                this._mainView.MatchSome(v =>
                                {
                                    v.HideErrorMessage();
                                    v.ClearMessageEvents();
                                });

                                this.ShowError(unlimitedMsg);
                                return;
                            }

                            // Single throws unless exactly one known device has this serial; the
                            // limit state is expected only for a device already listed on the
                            // account.
                            var currentKindle = db.User.Devices.Single(d => d.Serial == c.CurrentDevice.Pid);
                            // The offer is shown in its own dialog, not through the main view
                            // message.
                            ShowRecycleDialog(currentKindle, unlimitedMsg);
                        }
                        break;
                    default:
                        // Any state not listed here throws out of RunSynchronizationAsync to its
                        // caller.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Each call opens a new message window tracked for CloseErrorMessageView and logout.
        /// </summary>
        private void ShowMessageOnUserViews(string message)
        {
            this._errorMessageView = new Views.MessageView(FavImage).Some();
            this._errorMessageView.MatchSome(view =>
            {
                this._userViews.Add(view);
                view.ShowMessage(message);
            });
        }

        /// <summary>
        /// Steps run in order: device status into the database, models from the available books,
        /// download limit, then the selection window.
        /// </summary>
        private async Task ShowBookSelection()
        {
            try
            {
                // Reset before any await so RunSynchronizationAsync sees selection loading as
                // busy; the finally block sets it again even if loading throws, otherwise every
                // later sync would be skipped.
                _loadingBookSelectionSync.Reset();
                await UpdateBookDeviceStatusInDatabase();

                // Models are built after the database update, so each DeviceStatus matches the
                // device.
                var books = BuildBookModels(GetAvailableBooks());
                // The selection limit shown to the user comes from the account's downloads left.
                var downloadsLeft = GetDownloadsLeft();
                await SelectBooksToLoad(books, downloadsLeft);
            }
            finally
            {
                _loadingBookSelectionSync.Set();
            }
        }

        /// <summary>
        /// Reads the books on the device and writes their status into the database.
        /// </summary>
        private async Task UpdateBookDeviceStatusInDatabase()
        {
            await db.UpdateBookDeviceStatus((await GetBooksLoadedOnDevice()).ToList());
        }

        /// <summary>
        /// Builds one model per available book, in the order given.
        /// </summary>
        private List<BookViewModel> BuildBookModels(IEnumerable<BookMeta> availableBooks)
        {
            return availableBooks
                .Select(BuildBookModel)
                .ToList();
        }

        private BookViewModel BuildBookModel(BookMeta book)
        {
            // Books already on the device start out selected, so unselecting one marks it for
            // removal.
            return new BookViewModel(book.Id, book.Title, book.Author, book.DeviceStatus)
            {
                IsSelected = book.DeviceStatus == DeviceBookStatus.LoadedOnDevice
            };
        }

        /// <summary>
        /// With a device attached its books are collected; otherwise the result is empty.
        /// </summary>
        private async Task<IEnumerable<UsbCommon.DeviceBookMeta>> GetBooksLoadedOnDevice()
        {
            try
            {
                // Expects a context: with None, ValueOrFailure throws, and the catch reports and
                // rethrows it.
                return (await _syncContext.MapAsync(async c => (c.IsAttached
                    ? await c.CurrentDevice.CollectRalmetraBooksOnDevice()
                    : Enumerable.Empty<UsbCommon.DeviceBookMeta>()).Some()))
                    .ValueOrFailure();
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(GetBooksLoadedOnDevice)} exception");
                throw;
            }
        }

        /// <summary>
        /// ToList makes a separate list, so later changes to the user's books do not change the
        /// result.
        /// </summary>
        private IEnumerable<BookMeta> GetAvailableBooks()
        {
            // Trashed books are left out and the order is reversed for display.
            return db.User.AvailableBooks
                .Where(book => !book.IsTrashed)
                .Reverse()
                .ToList();
        }

        /// <summary>
        /// For example, DownloadsLeft of 3 allows 3 selections, while null with 12 available books
        /// allows 12.
        /// </summary>
        private int GetDownloadsLeft()
        {
            // No server limit means the user may select as many books as are available.
            return db.User.Unlimited.DownloadsLeft ?? db.User.AvailableBooks.Count();
        }

        /// <summary>
        /// For example, banners loaded 2 hours ago are reused and ones loaded 7 hours ago are
        /// fetched again; errors are only logged.
        /// </summary>
        private async Task SetBanner()
        {
            try
            {
                // Banners are kept for six hours; an empty or null result always reloads next
                // time.
                if (this.loadedBanners != null && this.loadedBanners.Length > 0 && (DateTime.Now - this.bannersLoadedDate) < timeToLiveBanners)
                {
                    this.LogTrace("Not loading new banners, using old ones.");
                }
                else
                {
                    this.LogTrace("Loading banners.");
                    this.loadedBanners = await GetBanners(BannerWidth, BannerHeight);
                    this.bannersLoadedDate = DateTime.Now;
                }

                // The view is updated on the UI thread with whatever is cached, even null.
                _dispatcher.RunOnUIThread(
                    delegate
                    {
                        this._mainView.MatchSome(v => { v.SetBanners(this.loadedBanners); });
                    }, null);
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(SetBanner)} exception");
            }
        }

        /// <summary>
        /// One client is shared by every banner download in the process.
        /// </summary>
        private static readonly HttpClient BannerClient = new HttpClient();

        /// <summary>
        /// Sends the promo request with fixed hardware data, the first device id and the banner
        /// size, then downloads each image.
        /// </summary>
        private async Task<BannerData[]> GetBanners(int width, int height)
        {
            var req = new GetKindlePromoImageReq(this._connectionSettings.CatalogueServiceUrl);
            req.HardwareInfo = new HardwareData
            {
                DeviceType = "kindle",
                GSMOperator = "none",
                Manufacturer = "Amazon",
                SystemVersion = "1.0"
            };
            // 0 is sent when the account has no registered device.
            req.DeviceId = this.db.User?.Devices?.FirstOrDefault()?.DeviceId ?? 0;
            req.ImageWidth = width;
            req.ImageHeight = height;
            // The request goes through a catalogue connection made by the connection factory.
            var response = await this._connectionFactory.CreateCatalogue().SendAsync<BannerImageListResponse>(req);
            if (response.IsError)
            {
                this.LogWarning("Error loading banners");
                // Null is stored in loadedBanners and forwarded to the view, and the next
                // SetBanner loads again.
                return null;
            }

            // The result keeps the response order, one entry per item.
            var items = new BannerData[response.Items.Length];
            this.LogTrace($"Got banners response, {response.Items.Length} items");

            for (int i = 0; i < response.Items.Length; i++)
            {
                var item = response.Items[i];
                var part = new BannerData();

                part.TargetUrl = item.TargetUrl;
                // Images are downloaded one after another; any failure throws and SetBanner only
                // logs it.
                var bytes = await BannerClient.GetByteArrayAsync(item.ImageUrl);

                part.ImageData = bytes;
                items[i] = part;
            }
            return items;
        }

        /// <summary>
        /// maxToSelect comes from GetDownloadsLeft; failures are reported and shown through
        /// HandleError.
        /// </summary>
        private async Task SelectBooksToLoad(List<BookViewModel> books, int maxToSelect)
        {
            try
            {
                this.LogTrace($"{nameof(SelectBooksToLoad)} {nameof(maxToSelect)}={maxToSelect} books count={books.Count()}");
                if (!books.Any())
                {
                    // With nothing to choose the selection window is skipped, but
                    // HandleBooksSelected still runs so account info gets refreshed.
                    HandleBooksSelected((Enumerable.Empty<long>(), Enumerable.Empty<long>()));
                    return;
                }

                // Closing first also clears the subscriptions of any earlier selection window, so
                // cover events do not stack up.
                CloseBooksSelectionView();

                // Set before the cover subscription so HandleDownloadedCover finds the list.
                _books = books.Some();

                // Covers finished while the window is open are filled into the matching models.
                _coverDownloadService.CoverDownloadedStream
                    .Subscribe(HandleDownloadedCover)
                    .DisposeWith(_booksSelectionSubscriptions);

                // Covers load one after another before the window appears; each failure is handled
                // inside LoadBookCoverAsync, so the loop continues.
                foreach (var book in books)
                {
                    await LoadBookCoverAsync(book);
                }

                // The window gets the models, the selection limit and the app icon.
                var booksSelectionView = new Views.BooksSelectionView(books, maxToSelect, FavImage);
                booksSelectionView.BooksSelectedStream
                    .Subscribe(HandleBooksSelected)
                    .DisposeWith(_booksSelectionSubscriptions);

                booksSelectionView.Show();
                // Stored after Show, so CloseBooksSelectionView can find and close it.
                _booksSelectionView = booksSelectionView.Some();
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(SelectBooksToLoad)} exception");
                HandleError(e);
            }
        }

        /// <summary>
        /// Looks up the model by publication id on the UI thread; no list or no match means nothing
        /// changes.
        /// </summary>
        private void HandleDownloadedCover(CoverDownloadItem coverDownloadItem)
        {
            _books.MatchSome(books =>
            {
                _dispatcher.RunOnUIThread(_ =>
                {
                    // The list captured before dispatch is the one searched, even if the window
                    // closed meanwhile.
                    books.FirstOrNone(x => x.Id == coverDownloadItem.PublicationId)
                        .MatchSome(bookModel =>
                        {
                            bookModel.CoverPath = coverDownloadItem.DestinationFileName.SomeNotNull();
                        });
                }, null);
            });
        }

        /// <summary>
        /// Returns at once when there is no context.
        /// </summary>
        private async Task WaitForCurrentSyncToEnd()
        {
            await _syncContext.MatchSomeAsync(async c =>
            {
                this.LogTrace("need to wait for current sync to end");
                await c.WaitForSyncToEnd();
                this.LogTrace("current sync finished");
            });
        }

        /// <summary>
        /// Async void, called by the selection window's stream or directly when there is nothing to
        /// choose.
        /// </summary>
        private async void HandleBooksSelected((IEnumerable<long> toLoad, IEnumerable<long> toDelete) books)
        {
            // The window closes first, which also clears its subscriptions.
            this.CloseBooksSelectionView();

            try
            {
                // ToDictionary throws on duplicate ids, so the user's books are expected to have
                // unique ids.
                var availableBooks = this.db.User.AvailableBooks
                    .ToDictionary(b => b.Id, b => b);

                // The indexer throws if a selected id is no longer among the user's books; the
                // catch reports it.
                var booksToLoad = books.toLoad.Select(id => availableBooks[id]).ToArray();
                var booksToDelete = books.toDelete.Select(id => availableBooks[id]).ToArray();

                this.LogTrace($"{nameof(this.HandleBooksSelected)} books to load: [{string.Join(", ", books.toLoad)}]");
                this.LogTrace($"{nameof(this.HandleBooksSelected)} books to delete: [{string.Join(", ", books.toDelete)}]");

                // A running sync ends before the transfer starts.
                await WaitForCurrentSyncToEnd();

                // The transfer runs on a pool thread; with no context nothing is transferred.
                await _syncContext.MatchSomeAsync(async c =>
                {
                    await Task.Run(async () => await c.TransferBooks(booksToDelete, booksToLoad));
                });
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(this.HandleBooksSelected)} exception");
                this.HandleError(ex);
            }
            finally
            {
                // Runs even after a failure so the remaining downloads shown stay current.
                if (this.sync != null)
                {
                    await this.sync.TryUpdateUnlimitedInfo();
                }
            }
        }

        /// <summary>
        /// A null path becomes None; failures are reported and shown through HandleError.
        /// </summary>
        private async Task LoadBookCoverAsync(BookViewModel book)
        {
            try
            {
                var bookCoverPath = await this.store.GetBookCoverPathAsync(book.Id);
                book.CoverPath = bookCoverPath.SomeNotNull();
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(LoadBookCoverAsync)} exception");
                this.HandleError(e);
            }
        }

        /// <summary>
        /// Closes any earlier prompt and asks whether to recycle the given account device.
        /// </summary>
        private void ShowRecycleDialog(KindleDevice device, string msg)
        {
            this.confirmWindow?.Close();
            // No mounted device is passed, since this prompt is about a device already on the
            // account.
            this.confirmWindow = new Views.NewKindleView(this.FavImage, null);
            this._userViews.Add(this.confirmWindow);

            // Yes closes the prompt, hides the main message and starts the recycle.
            this.confirmWindow.YesClicked += async (a, b) =>
            {
                this.confirmWindow.Close();
                this.HideMainMessage();

                this.LogTrace("will recycle other Kindle device");
                await this.RecycleDeviceAsync(device);
            };

            this.confirmWindow.NoClicked += (a, b) =>
            {
                this.LogTrace("device recycle canceled");
                this.confirmWindow.Close();
            };

            this.confirmWindow.Show(msg);
        }

        /// <summary>
        /// The first-device prompt goes through ShowMainMessage, so it is also replayed on a new
        /// main window.
        /// </summary>
        private void ShowAddFirstKindleDialog(IMountedDevice device, string msg)
        {
            try
            {
                this.confirmWindow?.Close();
                this.confirmWindow = new Views.NewKindleView(FavImage, device);
                this._userViews.Add(confirmWindow);

                // Yes is handled by ConfirmWindow_YesClicked, which reads the device from this
                // window.
                confirmWindow.YesClicked += this.ConfirmWindow_YesClicked;
                confirmWindow.NoClicked += (a, b) =>
                {
                    this.LogTrace("not attaching kindle");
                    this.confirmWindow.Close();
                };
                this.ShowMainMessage(msg, this.confirmWindow);
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(ShowAddFirstKindleDialog)} exception");
                this.HandleError(e);
            }
        }

        /// <summary>
        /// Async void; exceptions from the sync are caught and shown.
        /// </summary>
        private async void ConfirmWindow_YesClicked(object sender, EventArgs e)
        {
            this.confirmWindow.Close();

            this.LogTrace("attaching new kindle");
            HideMainMessage();

            // Device is the one captured when the dialog was created; the context is set up before
            // syncing so the sync targets that Kindle.
            SetupSyncContext(confirmWindow.Device);
            try
            {
                await RunSynchronizationAsync(isStartedManualy: true);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(ConfirmWindow_YesClicked)} sync exception");
                HandleError(ex);
            }
        }

        /// <summary>
        /// The message and window are remembered so ShowMainWindow can show them again when the
        /// main view is reopened.
        /// </summary>
        private void ShowMainMessage(string msg, Views.NewKindleView confirmWindow)
        {
            // When a user is stored and no main view exists, ShowMainWindow assigns _mainView
            // before its first await, so the block below attaches to the new window.
            this.ShowMainViewWithNoError();
            this.isMainViewMessageVisible = true;
            this.mainViewMessageView = confirmWindow;
            this.mainViewMessageText = msg;

            // The main view shows the new-device message; clicking it reopens the prompt with the
            // stored text.
            this._mainView.MatchSome(v =>
            {
                v.HideUsbDetectionInterruptedMessage();
                v.ShowNewKindle();
                v.ClearMessageEvents();

                // ClearMessageEvents above removes older handlers so one click opens only one
                // dialog.
                v.OnShowNewKindleClick += () =>
                {
                    v.HideErrorMessage();
                    confirmWindow.Close();
                    confirmWindow.Show(msg);
                };
            });
        }

        /// <summary>
        /// Closes the remembered prompt, clears the replay state, and removes all three notices and
        /// their click handlers.
        /// </summary>
        private void HideMainMessage()
        {
            isMainViewMessageVisible = false;
            mainViewMessageView?.Close();
            mainViewMessageView = null;
            mainViewMessageText = null;
            this._mainView.MatchSome(v =>
            {
                v.ClearMessageEvents();
                v.HideNewKindleMessage();
                v.HideUsbDetectionInterruptedMessage();
            });
        }

        /// <summary>
        /// The main view is brought up and cleared before the new text is shown.
        /// </summary>
        private void ShowMainViewError(string text)
        {
            ShowMainViewWithNoError();
            _mainView.MatchSome(v => { v.ShowErrorMessage(text); });
        }

        /// <summary>
        /// Same as ShowMainViewError but with the view's own network error message.
        /// </summary>
        private void ShowMainViewNetworkError()
        {
            ShowMainViewWithNoError();
            this._mainView.MatchSome(v => v.ShowNetworkErrorMessage());
        }

        private void ShowMainViewWithNoError()
        {
            // With no main view this opens it, and ShowMainWindow in turn calls back here only
            // through messages, not recursion on the same path.
            _mainView.Match(v =>
            {
                v.Present();
                v.HideErrorMessage();
            }, this.ShowMainWindow);
        }

        /// <summary>
        /// Waits for a running sync, then asks the flow to recycle the device; errors are reported
        /// and shown.
        /// </summary>
        private async Task RecycleDeviceAsync(KindleDevice device)
        {
            try
            {
                await this.WaitForCurrentSyncToEnd();
                await _syncContext.MatchAsync(
                    async c =>
                    {
                        // The outcome decides whether the sync runs again or an error is shown.
                        var res = await c.RecycleDeviceAsync(device);
                        this.LogTrace($"recycle result: {res}");

                        switch (res)
                        {
                            // On success or an already added device the sync runs again so books
                            // can be transferred to the freed slot.
                            case RecycleRequestOutcome.OK:
                            case RecycleRequestOutcome.DeviceIsAlreadyUnlimited:
                                await this.RunSynchronizationAsync();
                                break;

                            default:
                                {
                                    // Resource key is Recycle_ plus the outcome name; a missing
                                    // key falls back to the general error.
                                    var msgPromo = Ralmetra.Kindle.Resources.Errors.ResourceManager.GetString($"Recycle_{res}",
                                        Ralmetra.Kindle.Resources.Errors.Culture);
                                    msgPromo = msgPromo ?? Ralmetra.Kindle.Resources.Errors.ERR_GENERAL_ERROR;

                                    ShowError(msgPromo);
                                    break;
                                }
                        }
                    },
                    () =>
                    {
                        this.LogTrace("Device disconnected, cancel sync");
                    });

            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(RecycleDeviceAsync)} exception");
                this.HandleError(e);
            }
        }

        /// <summary>
        /// Errors raised by the login window go through the common error handling.
        /// </summary>
        private void View_OnError(Views.ViewBase view, Exception ex)
        {
            HandleError(ex);
        }

        /// <summary>
        /// Volatile, since async continuations of LogoutAsync may read and write it on different
        /// threads.
        /// </summary>
        private volatile bool _isLoggingOut;

        /// <summary>
        /// Silent errors are only traced; others get a user message shown on the UI thread.
        /// </summary>
        private void HandleError(Exception ex)
        {
            if (IsSilentFail(ex))
            {
                this.LogTrace("silent fail: " + ex.Message);
                return;
            }

            var message = ResolveErrorMessage(ex);
            // The message is passed as the dispatcher state, matching ShowError's object
            // parameter.
            _dispatcher.RunOnUIThread(ShowError, message);
        }

        /// <summary>
        /// Decides which errors are only traced instead of shown to the user.
        /// </summary>
        private bool IsSilentFail(Exception ex)
        {
            switch (ex)
            {
                case ProtocolException protocol:
                    // A wrong-password protocol error is silenced.
                    return protocol.Error == Ralmetra.Core.Comm.Enums.Errors.ERR_WRONG_PASS;
                case HttpRequestException httpRequestException:
                    // These HTTP failures are matched on message text, so a different runtime
                    // message would make them visible.
                    return httpRequestException.Message.Contains("403") ||
                           httpRequestException.Message.Contains("An error occurred while sending the request") ||
                           httpRequestException.Message.Contains("No such host is known");
                case SyncCanceledException _:
                case EmptyResolverResponseException _:
                case IncorrectCountryConfigException _:
                    return true;
            }

            // Any other exception type is shown.
            return false;
        }

        /// <summary>
        /// Order: unwrap a later-download error, map protocol errors, let IO text override, then
        /// network text, then the generic message.
        /// </summary>
        private string ResolveErrorMessage(Exception ex)
        {
            string message = null;
            switch (ex)
            {
                case TryDownloadLaterException _:
                    // The inner exception decides the message; if it is null, every check below
                    // leaves the message empty and the generic text is used.
                    ex = ex.InnerException;
                    break;
            }

            if (ex is ProtocolException pe)
            {
                if (pe.InnerException != null && NetworkExceptionHelper.IsNetworkError(pe.InnerException))
                {
                    message = Ralmetra.Kindle.Resources.Errors.GeneralNetworkError;
                }
                else
                {
                    // The resource key is the error's enum name.
                    message = Ralmetra.Kindle.Resources.Errors.ResourceManager.GetString(pe.Error.ToString(), Ralmetra.Kindle.Resources.Errors.Culture);
                    switch (pe.Error)
                    {
                        // For example, ERR_CORE_TOO_OLD fills the running file's product version
                        // into its resource text.
                        case Ralmetra.Core.Comm.Enums.Errors.ERR_CORE_TOO_OLD:
                            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                            var appVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
                            message = string.Format(message, appVersion);
                            break;
                        // This error uses its own resource property in place of the lookup above.
                        case Ralmetra.Core.Comm.Enums.Errors.ERR_PURCHASED_ITEM_PREPARING:
                            message = Ralmetra.Kindle.Resources.Errors.ERR_PURCHASED_ITEM_PREPARING;
                            break;
                    }

                    // An error name with no resource text falls back to the general error text.
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = Ralmetra.Kindle.Resources.Errors.ResourceManager.GetString(Ralmetra.Core.Comm.Enums.Errors.ERR_GENERAL_ERROR.ToString(), Ralmetra.Kindle.Resources.Errors.Culture);
                    }
                }
            }

            // IO errors show the system text, replacing any protocol message.
            if (ex is IOException || ex?.InnerException is IOException)
            {
                message = ex.Message;
            }

            // Only used when nothing above produced a message.
            if (string.IsNullOrWhiteSpace(message) && NetworkExceptionHelper.IsNetworkError(ex))
            {
                message = Ralmetra.Kindle.Resources.Errors.GeneralNetworkError;
            }

            // Anything still unresolved is logged as a warning and shown with the generic text.
            if (string.IsNullOrWhiteSpace(message))
            {
                this.LogWarning("Displaying error", ex);
                message = Ralmetra.Kindle.Resources.Errors.ErrorOccured;
            }

            return message;
        }

        public Image ErrorImage { get; set; }

        public Image FavImage { get; set; }

        /// <summary>
        /// Each call opens a new message window that is not tracked in _userViews.
        /// </summary>
        private void ShowError(object state)
        {
            var message = (string)state;

            var messageView = new Views.MessageView(FavImage);
            messageView.ShowMessage(message);
        }



        private async void Notification_KindleSynchronizationStart()
        {
            // Each sync start re-arms both notifications; a book failure turns the end one off so
            // a finished sync with failed books does not also say it succeeded.
            shouldShowEndTooltip = true;
            shouldShowBookErrorsTooltip = true;
            // The start notification is sent with the error flag false.
            await OnShowNotification.Invoke(TextResources.SyncStartTitle, TextResources.SyncStartText, false);
        }

        /// <summary>
        /// Only the first finish after a start can notify; states other than Finished, SyncError
        /// and NetworkError still use up the flag without a notification.
        /// </summary>
        private async void Notification_SynchronizationFinished(SyncFlowState state)
        {
            if (shouldShowEndTooltip)
            {
                shouldShowEndTooltip = false;

                if (state == SyncFlowState.Finished)
                {
                    await OnShowNotification.Invoke(TextResources.SyncEndTitle, TextResources.SyncEndText, false);
                }
                else if (state == SyncFlowState.SyncError || state == SyncFlowState.NetworkError)
                {
                    await OnShowNotification.Invoke(TextResources.SyncEndErrorTitle, TextResources.SyncEndErrorText, true);
                }
            }
        }

        /// <summary>
        /// An interruption replaces the end notification and also stops further book error
        /// notifications for this run.
        /// </summary>
        private async void Notification_SynchronizationInterrupted()
        {
            if (shouldShowEndTooltip)
            {
                shouldShowEndTooltip = false;
                shouldShowBookErrorsTooltip = false;
                await OnShowNotification.Invoke(TextResources.SyncInterruptedTitle, TextResources.SyncInterruptedText, true);
            }
        }

        /// <summary>
        /// Uses the sync end title with the given text.
        /// </summary>
        private async void Notification_UserDataUpdated(string message)
        {
            await OnShowNotification.Invoke(TextResources.SyncEndTitle, message, false);
        }

        /// <summary>
        /// Each failed book turns off the end notification and is shown on its own while book
        /// errors are still allowed.
        /// </summary>
        private async void Notification_BookContentDownloadFailed(BookMeta book, Db.KindleDevice device, string error)
        {
            shouldShowEndTooltip = false;
            if (shouldShowBookErrorsTooltip)
            {
                await OnShowNotification.Invoke(string.Format(AppResources.ItemDownloadError, book.Title), error, true);
            }
        }

        /// <summary>
        /// Both flags start false, so nothing is shown before the first device sync start.
        /// </summary>
        private bool shouldShowEndTooltip;
        private bool shouldShowBookErrorsTooltip;

        /// <summary>
        /// Waits for a running sync, closes the About window, then runs a manual check, which opens
        /// the update window.
        /// </summary>
        public async void RequestUpdateCheck()
        {
            await this.WaitForCurrentSyncToEnd();
            this.HideAboutWindow();
            await this.CheckUpdate(true);
        }

        /// <summary>
        /// True while WaitFromLastUserInteraction loops, so later timer ticks return at once.
        /// </summary>
        private bool waitToCheckUpdateInProgress;

        /// <summary>
        /// Runs on a timer thread each hour and once from Loaded with the controller as sender.
        /// </summary>
        private async void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Mac updates go through the host via OnUpdateRequested instead.
            if (IsMac)
            {
                return;
            }

            this.LogDebug("UpdateTimer fired");
            // One waiting check at a time; hourly ticks while waiting for idle are dropped.
            if (this.waitToCheckUpdateInProgress)
            {
                this.LogDebug("Previous update is waiting, cancelling this one");
                return;
            }

            // A running sync ends before the auto-update option is read.
            await WaitForCurrentSyncToEnd();

            if (this.db.App.IsAutoUpdate)
            {
                // Checks at most once a day unless the call came from Loaded, whose sender is the
                // controller.
                if (!db.Update.UpdateCheckedDate.HasValue || (DateTime.Now - db.Update.UpdateCheckedDate.Value >= TimeSpan.FromDays(1)) || sender is Controller)
                {
                    // The option is read again after the idle wait, since it may have changed
                    // meanwhile.
                    await WaitFromLastUserInteraction(TimeSpan.FromMinutes(10));
                    if (this.db.App.IsAutoUpdate)
                    {
                        this.LogTrace("Checking update automaticaly");
                        await CheckUpdate(false);
                    }
                    else
                    {
                        this.LogDebug("Autoupdate option is off, stop checking update");
                    }
                }
                else
                {
                    this.LogDebug("Too early to check updates");
                }
            }
            else
            {
                this.LogDebug("Autoupdate option is off");
            }
        }

        /// <summary>
        /// For example, with the main window hidden and the last interaction 3 minutes ago, it
        /// waits 5 minutes, sees 8 minutes and waits again, then leaves at 13.
        /// </summary>
        private async Task WaitFromLastUserInteraction(TimeSpan delay)
        {
            // Set for the whole wait and cleared only when the loop exits.
            waitToCheckUpdateInProgress = true;
            // Loops in five-minute steps until ten idle minutes have passed and the main view is
            // hidden; it can wait indefinitely while the window stays open.
            while (DateTime.Now - ViewBase.LastInteraction < delay || (_mainView.Map(v => v.IsVisible).ValueOr(false)))
            {
                if (_mainView.Map(v => v.IsVisible).ValueOr(false))
                {
                    this.LogTrace("Waiting to close main view");
                }
                else
                {
                    this.LogTrace("Waiting for user to stop interacting to check for update.");
                }
                await Task.Delay(TimeSpan.FromMinutes(5));
            }
            // Cleared once the user has been idle long enough and the main window is hidden.
            waitToCheckUpdateInProgress = false;
        }

        /// <summary>
        /// Errors are only reported; a thrown error leaves the in-progress flag as it was.
        /// </summary>
        private async Task CheckUpdateOnServer(bool isManual)
        {
            try
            {
                this.LogTrace("Update check fired");

                // A null result means the check failed and the in-progress flag is cleared so a
                // later check can run; a cancelled result leaves the flag as it is.
                var loadedVersion = await checker?.TryDownloadUpdate();
                if (loadedVersion == null)
                {
                    this.LogTrace("Can't check for update.");
                    this.db.Update.InProgress = false;
                    return;
                }

                if (loadedVersion.IsCancelled)
                {
                    return;
                }

                // A downloaded version is recorded through UpdateChecked, which is not awaited, so
                // the trace below runs before its save finishes.
                if (loadedVersion.LoadedVersion != null)
                {
                    UpdateChecked(loadedVersion.LoadedVersion, isManual);
                    this.LogTrace("Update downloaded.");
                    return;
                }

                // No version and no cancellation means there is nothing newer.
                UpdateChecked(null, isManual);
                this.LogTrace("No update.");
            }
            catch (Exception e)
            {
                this.LogReport(e, $"{nameof(CheckUpdateOnServer)} exception");
            }
        }

        /// <summary>
        /// Missing byte or percent values are stored as zero.
        /// </summary>
        private void UpdateDownloadProgress(long? loadedBytes, long totalBytes, double? percent)
        {
            SetUpdateProgress(loadedBytes ?? 0, totalBytes, percent ?? 0);
        }

        /// <summary>
        /// Starts the installer through the checker, then asks the host to exit.
        /// </summary>
        private void StartUpdate()
        {
            this.LogTrace("Starting update process.");
            this.checker.StartUpdate();
            // Asks the host to quit right after starting the installer.
            OnExitRequested?.Invoke();
        }

        /// <summary>
        /// Stops the running update download through the checker.
        /// </summary>
        private void CancelUpdate()
        {
            this.LogTrace("Stop loading update.");
            this.checker.CancelUpdate();
        }

        /// <summary>
        /// Lets the host save the database on demand.
        /// </summary>
        public async Task SaveState()
        {
            await this.db.SaveAsync();
        }

        /// <summary>
        /// Subscriptions are cleared only when a selection window exists.
        /// </summary>
        private void CloseBooksSelectionView()
        {
            // Cleared first so cover events still in flight find no book list to update.
            _books = Option.None<List<BookViewModel>>();

            // Subscriptions are cleared before Close, so the window's events no longer reach this
            // class while it closes.
            _booksSelectionView.MatchSome(v =>
            {
                _booksSelectionSubscriptions.Clear();
                v.Close();
            });
        }

        /// <summary>
        /// Releases subscriptions, the current flow and the timer; safe to call when Loaded never
        /// ran, since the timer may be null.
        /// </summary>
        public void Dispose()
        {
            // Clear disposes the selection subscriptions the same way CloseBooksSelectionView
            // does.
            _booksSelectionSubscriptions.Clear();

            _usbEventsSubscriptions.Clear();

            // The flow is disposed and the field cleared so no later code can use it.
            _syncContext.MatchSome(c => { c.Dispose(); });
            _syncContext = Option.None<SynchronizationFlow>();

            // The null check covers a controller whose Loaded never created the timer.
            updateTimer?.Dispose();
        }
    }
}
