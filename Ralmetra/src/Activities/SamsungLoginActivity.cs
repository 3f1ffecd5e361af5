/*
 * Signs the user in through an external account's web login page shown in a WebView, then
 * activates the app account with the returned authorization code. OnCreate loads the login URL or
 * restores the saved WebView state. SamsungLoginWebViewClient watches each finished page; once a
 * URL carries both code and code_expires_in, it hides the page and calls StartActivationLoader,
 * which stores the code in _code for OnCreateLoader to hand to SamsungActivationLoader. The
 * background result reaches OnLoadFinished, which posts a message to _handler so HandleMessage can
 * finish with Ok or show an error dialog. Back, a close=true page, or an about page end the
 * activity as Canceled.
 */
using System;
using System.Linq;
using System.Text;
using Android.Accounts;
using Android.App;
using Android.Content.PM;
using Ralmetra.Reader.I10n;
using Android.Widget;
using Android.Webkit;
using Ralmetra.Reader;
using Ralmetra.Reader.Db;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Ralmetra.Fragments;
using Android.Views;
using Ralmetra.Reader.Sync;
using Ralmetra.Extensions;
using Android.Net;
using View = Android.Views.View;
using ProgressBar = global::Android.Widget.ProgressBar;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SamsungLoginActivity : BaseActivity, global::Android.Support.V4.App.LoaderManager.ILoaderCallbacks
    {
        private const string SamsungServiceId = "YOUR_SAMSUNG_SERVICE_ID";
        /// <summary>
        /// StartWebView fills {0} with SamsungServiceId, {1} with the country and {2} with the
        /// language.
        /// </summary>
        private const string LoginUrl = "https://account.samsung.com/mobile/account/check.do?serviceID={0}&actionID=StartOAuth2&countryCode={1}&languageCode={2}";

        /// <summary>
        /// These resource ids double as the loader id, the error dialog type, and the What codes
        /// that HandleMessage compares against.
        /// </summary>
        private const int ActivationLoaderId = Resource.Id.samsung_activation_loader;
        private const int ErrorDialogId = Resource.Id.samsung_error_dialog;
        private const int ActivationSuccessMsgId = Resource.Id.samsung_success;
        private const int ShowErrorMsgId = Resource.Id.samsung_show_error;
        private const string ErrorDialogTag = "error_dlg";

		protected SignUpTopBar _topBarFragment;
		protected WebView _webView;
		protected FrameLayout _webViewFrame;
		protected ProgressBar _progressBar;

        /// <summary>
        /// StartActivationLoader writes _code before the loader is created, and OnCreateLoader
        /// reads it; OnLoadFinished writes _errorMsg before posting ShowErrorMsgId, and
        /// HandleMessage reads it.
        /// </summary>
        string _code;
        string _errorMsg;

        protected SignUpTopBar TopBarFragment
        {
            get
            {
                // A failed lookup leaves the field null, so the search is repeated on the next
                // access.
                return _topBarFragment ??= SupportFragmentManager.FindFragmentByTag("SignUpTopBarFragment") as SignUpTopBar;
            }
        }

        protected FrameLayout WebViewFrame
        {
            get
            {
                return this.FindById(Resource.Id.webview_frame, ref _webViewFrame);
            }
        }

        protected ProgressBar ProgressBar
        {
            get
            {
                return this.FindById(Resource.Id.web_view_progress, ref _progressBar);
            }
        }

        public bool IsSamsungAccountRegistered
        {
            // True only when the service is available and the account manager holds at least one
            // account of the given type.
            get { return RalmetraApplication.IsSamsungServiceAvailable && AccountManager.Get(this).GetAccountsByType("com.osp.app.signin").Length > 0; }
        }

        protected override bool TryLoginWithPlay { get { return false; } }

        public SamsungLoginActivity()
        {
        }

        public SamsungLoginActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        #region Life cycle

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.WebViewActivity);
            TopBarFragment.BackButton.Click += BackButtonClick;

            _webView = new WebView(this);
            // The client and JavaScript are set before the saved state is restored, so a restored
            // page is shown and its redirect handled as on a fresh start.
            _webView.SetWebViewClient(new SamsungLoginWebViewClient(this));
            _webView.Settings.JavaScriptEnabled = true;

            // On recreation, the page history comes from the bundle saved in OnSaveInstanceState
            // instead of loading the login page again.
            if (bundle != null)
            {
                _webView.RestoreState(bundle);
            }
            else
            {
                StartWebView(LoginUrl);
            }

            // The page starts hidden; OnPageFinished makes it visible unless an error was
            // reported.
            _webView.Visibility = ViewStates.Gone;
            _webView.RequestFocus();
            _webView.Touch += WebView_Touch;
            WebViewFrame.AddView(_webView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // -1 is returned when the intent has no request code extra.
            var requestCode = Intent.GetIntExtra(RequestCodeExtra, -1);
            // If already logged in and the request code is 4, the activity ends straight away with
            // Ok.
            if (Config.Instance.IsLoggedInSamsung && requestCode == 4)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        public override void OnBackPressed()
        {
            // Cancel already sets Canceled and finishes before the base back handling runs.
            Cancel();
            base.OnBackPressed();
        }
        #endregion

        void StartWebView(string url)
        {
            var locale = Resources.Configuration.Locale;
            var country = locale.Country;
            var language = locale.Language;
            // Empty locale parts fall back to fixed default values, so the URL always has both
            // parameters.
            if (string.IsNullOrEmpty(country))
            {
                country = "PL";
            }
            
            if (string.IsNullOrEmpty(language))
            {
                language = "pl";
            }

            _webView.LoadUrl(string.Format(url, SamsungServiceId, country, language));
        }

        void WebView_Touch(object sender, View.TouchEventArgs e)
        {
            WebView webView = sender as WebView;
            switch (e.Event.Action)
            {
                // Focus is requested on press and release so the WebView keeps focus when touched;
                // Handled stays false so the WebView still processes the touch itself.
                case MotionEventActions.Down:
                case MotionEventActions.Up:
                    if (!webView.HasFocus)
                    {
                        webView.RequestFocus();
                    }
                    break;
            }
            e.Handled = false;
        }

        void BackButtonClick(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The base state is saved first, and the WebView state is added to the same bundle
            // that OnCreate passes to RestoreState.
            _webView.SaveState(outState);
        }

        internal void SetProgressVisibility(ViewStates state)
        {
            // Skipped once the activity is finishing, so views being torn down are not changed.
            if (!IsFinishing)
            {
                ProgressBar.Visibility = state;
            }
        }

        void Cancel()
        {
            // Destroying the loader resets it, so its DeliverResult drops any result still to
            // come.
            SupportLoaderManager.DestroyLoader(ActivationLoaderId);
            SetResult(Result.Canceled);
            Finish();
        }

        internal void ShowError(string errorMsg)
        {
            OkDialogFragment dialog = new OkDialogFragment(errorMsg, null, global::Android.Resource.Drawable.IcDialogAlert, global::Android.Resource.String.Ok);
            // The callback message comes from _handler, and Type is ErrorDialogId, the value
            // HandleMessage looks for in Arg1.
            dialog.SetCallback(_handler.ObtainMessage());
            dialog.Type = ErrorDialogId;
            dialog.Show(SupportFragmentManager, ErrorDialogTag);
        }

        public override bool HandleMessage(Message msg)
        {
            // Arg1 and What are checked independently, so one message can match both; the method
            // always reports the message as handled.
            var id = msg.Arg1;
            if (id == ErrorDialogId)
            {
                SetResult(Result.Canceled);
                Finish();
            }

            id = msg.What;
            if (id == ActivationSuccessMsgId)
            {
                SetResult(Result.Ok);
                Finish();
            }
            else if (id == ShowErrorMsgId)
            {
                ShowError(_errorMsg);
            }

            return true;
        }

        #region Activation

        class SamsungLoginWebViewClient : WebViewClient
        {
            /// <summary>
            /// Held weakly so the client does not keep the activity alive; Activity returns null
            /// once the activity is collected.
            /// </summary>
            WeakReference<SamsungLoginActivity> _activity;
            /// <summary>
            /// Once set it is never cleared, so every later finished page stays hidden.
            /// </summary>
            bool _errorOccured;

            SamsungLoginActivity Activity
            {
                get
                {
                    SamsungLoginActivity activity = null;
                    _activity.TryGetTarget(out activity);
                    return activity;
                }
            }

            public SamsungLoginWebViewClient(SamsungLoginActivity activity)
            {
                _activity = new WeakReference<SamsungLoginActivity>(activity);
            }

            public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                Ralmetra.Core.Comm.Exceptions.ProtocolException ex = null;
                string errorText = string.Empty;
                // Only the listed error codes get a specific protocol exception message; any other
                // code falls back to the generic page-failed text. The raw numeric code is
                // appended in parentheses either way.
                switch (errorCode)
                {
                    case ClientError.FileNotFound:
                        ex = new Ralmetra.Core.Comm.Exceptions.ProtocolException(Ralmetra.Core.Comm.Enums.Errors.ERROR_CONNECT_BASE);
                        break;

                    case ClientError.FailedSslHandshake:
                    case ClientError.RedirectLoop:
                    case ClientError.Io:
                        ex = new Ralmetra.Core.Comm.Exceptions.ProtocolException(Ralmetra.Core.Comm.Enums.Errors.ENCODING_NULL);
                        break;

                    case ClientError.ProxyAuthentication:
                    case ClientError.Authentication:
                    case ClientError.UnsupportedAuthScheme:
                        ex = new Ralmetra.Core.Comm.Exceptions.ProtocolException(Ralmetra.Core.Comm.Enums.Errors.PARSE_ERROR_CODE);
                        break;
                }
                if (ex != null)
                {
                    errorText = Reader.I10n.Locale.getExceptionMessage(ex);
                }
                else
                {
                    errorText = Reader.I10n.Locale.getText("unl_mobile_page_failed");
                }

                _errorOccured = true;
                if (Activity != null && !Activity.IsFinishing)
                {
                    Activity.ShowError(string.Format("{0} ({1})", errorText, (int)errorCode));
                }
            }

            public override void OnPageFinished(WebView view, string url)
            {
                // On error the page is hidden and the progress bar is left as it is.
                if (_errorOccured)
                {
                    view.Visibility = ViewStates.Gone;
                    return;
                }
                else
                {
                    view.Visibility = ViewStates.Visible;
                }

                if (Activity != null)
                {
                    Activity.SetProgressVisibility(ViewStates.Gone);
                }

                //"about:blank" is for application close if user connects his samsung account then activity does't get signal about it, so this turn off activity after comeback to app
                if (url.StartsWith("about"))
                {
                    if (Activity != null && !Activity.IsFinishing)
                    {
                        Activity.SetResult(Result.Canceled);
                        Activity.Finish();
                        return;
                    }
                }
                else if (url.StartsWith("http"))
                {
                    global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(url);
                    string close = uri.GetQueryParameter("close");
                    string code = uri.GetQueryParameter("code");
                    string codeExpiresIn = uri.GetQueryParameter("code_expires_in");

                    // Both parameters must be non-empty; for example, a query with code=abc and
                    // code_expires_in=300 starts activation, while code alone does not.
                    bool codeChecked = !string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(codeExpiresIn);

                    if (codeChecked)
                    {
                        // The page is hidden and progress is shown while activation runs; if the
                        // activity is gone, nothing happens.
                        view.Visibility = ViewStates.Gone;
                        if (Activity != null)
                        {
                            Activity.SetProgressVisibility(ViewStates.Visible);
                            Activity.StartActivationLoader(code);
                            return;
                        }
                    }
                    else if (!string.IsNullOrEmpty(close) && close.Contains("true"))
                    {
                        if (Activity != null && !Activity.IsFinishing)
                        {
                            Activity.SetResult(Result.Canceled);
                            Activity.Finish();
                        }
                    }
                }

            }
        }


        class SamsungActivationLoaderResult : Java.Lang.Object
        {
            public readonly bool Activated;
            public readonly string Error;
            /// <summary>
            /// ErrorCode stays -1 unless the failure came from a ProtocolException.
            /// </summary>
            public readonly int ErrorCode;
            
            public SamsungActivationLoaderResult(bool activated, string error, int errorCode = -1)
            {
                Activated = activated;
                Error = error;
                ErrorCode = errorCode;
            }
        }
        

        void StartActivationLoader(string code)
        {
            _code = code;
            // A loader is created only when none exists; a later call still updates _code, but an
            // existing loader keeps the code it was built with.
            if (SupportLoaderManager.GetLoader(ActivationLoaderId) == null)
            {
                SupportLoaderManager.InitLoader(ActivationLoaderId, null, this);
            }
        }

        public global::Android.Support.V4.Content.Loader OnCreateLoader(int id, Bundle args)
        {
            // Any other id gets null.
            if (id == ActivationLoaderId)
            {
                return new SamsungActivationLoader(this, _code);
            }

            return null;
        }

        public void OnLoadFinished(global::Android.Support.V4.Content.Loader loader, Java.Lang.Object data)
        {
            if (loader.Id == ActivationLoaderId)
            {
                var samsungData = data as SamsungActivationLoaderResult;
                // Results are handed on through _handler so the error dialog and finishing happen
                // outside the loader callback, where fragment transactions are not allowed; with
                // no handler the result is dropped.
                if (samsungData != null && _handler != null)
                {
                    Message msg;
                    if (!samsungData.Activated)
                    {
                        _errorMsg = samsungData.Error;
                        msg = _handler.ObtainMessage(ShowErrorMsgId);
                        _handler.SendMessage(msg);
                        return;
                    }
                    msg = _handler.ObtainMessage(ActivationSuccessMsgId);
                    _handler.SendMessage(msg);
                }
            }
        }

        public void OnLoaderReset(global::Android.Support.V4.Content.Loader loader)
        {
        }

        class SamsungActivationLoader : AsyncTaskLoader
        {
            string _code;
            SamsungActivationLoaderResult _result;

            public SamsungActivationLoader(global::Android.Content.Context context, string code) : base(context)
            {
                _code = code;
            }

            public override Java.Lang.Object LoadInBackground()
            {
                try
                {
                    // The outcome is kept in _result so OnStartLoading can redeliver it on a later
                    // start without activating again.
                    var result = Activation.ActivateWithToken(_code, Ralmetra.Core.Comm.Domain.Samsung, null, null);
                    if (result.IsError)
                    {
                        _result = new SamsungActivationLoaderResult(false, result.ErrorMessage);
                    }
                    else
                    {
                        _result = new SamsungActivationLoaderResult(true, null);
                    }
                    return _result;
                }
                catch (Core.Comm.Exceptions.ProtocolException ex)
                {
                    // The message joins the localized protocol text and the check-connection
                    // string on two lines.
                    var error = string.Format("{0}\n{1}", Reader.I10n.Locale.getProtocolExceptionMessage(ex.Message), Context.Resources.GetString(Resource.String.checkConnection));
                    _result = new SamsungActivationLoaderResult(false, error, ex.ErrorCode);
                    return _result;
                }
            }

            public override void DeliverResult(Java.Lang.Object data)
            {
                // A reset loader drops the result; a stopped loader does not deliver but keeps
                // _result for the next start.
                if (IsReset)
                {
                    return;
                }

                if (IsStarted)
                {
                    base.DeliverResult(data);
                }
            }

            protected override void OnStartLoading()
            {
                // A cached result is delivered directly; otherwise a background load is forced.
                if (_result != null)
                {
                    DeliverResult(_result);
                }
                else
                {
                    ForceLoad();
                }
            }

            protected override void OnStopLoading()
            {
                CancelLoad();
            }

            protected override void OnReset()
            {
                // Clearing the cache after stopping means a loader started again activates anew.
                OnStopLoading();
                _result = null;
            }
        }
        #endregion

    }
}
