/*
 * Runs a PayPal subscription payment. A background thread asks the unlimited service client to
 * start a trial or recurring PayPal payment and passes this activity as the redirect handler.
 * HandlePaypalRedirect loads the given page into the WebView, then blocks its calling thread on a
 * ManualResetEvent until the nested WebViewClient sees a success or cancel URL, stores the token
 * and signals the event, and returns that token to the client. A successful call returns Ok and
 * finishes the activity; a failure shows an error dialog whose dismissal returns Canceled, and the
 * retry button starts a new run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Ralmetra.Core.Comm;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.UnlimitedMgmt;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.I10n; 
using Ralmetra.Reader.Db;
using Android.Runtime;
using ImageButton = global::Android.Widget.ImageButton;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Declaring these changes keeps a rotation from recreating the activity, so the WebView page
    /// and the running payment thread stay tied to this instance.
    /// </summary>
    [Activity (ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PayPalActivity : BaseActivity, IExternalRedirectHandler, Handler.ICallback
    {
        /// <summary>
        /// Keys for the ids read in OnCreate; the token key is also the query parameter name read
        /// from the success redirect URL.
        /// </summary>
        public const string PacketPeriodIdExtra = "packet_period_id";
        public const string PacketTrialIdExtra = "packet_trial_id";
        public const string TokenExtra = "token";

        private const string ErrorDialogTag = "error_dialog";
        private const int ErrorDialogId = Resource.Id.error_dialog;

        /// <summary>
        /// Written by PayPalWebViewClient and read by HandlePaypalRedirect once the event is
        /// signalled; null means cancelled or no token in the URL.
        /// </summary>
        protected string _token;
        protected long _packetPeriodId;
        protected long _packetTrialId;
        protected ViewGroup _progressLayout;
        protected WebView _webView;
        protected ViewGroup _connectionError;
        protected ImageButton _retryButton;
        protected Handler _dialogHandler;
        protected bool _isInstanceStateSaved;
        /// <summary>
        /// Created signalled; HandlePaypalRedirect resets it before loading a page, and the
        /// success, cancel and exception paths set it again.
        /// </summary>
        protected ManualResetEvent _payPalRedirectedEvent = new ManualResetEvent(true);

        #region Views

        protected ViewGroup ProgressLayout
        {
            get { return this.FindById<ViewGroup>(Resource.Id.progress_layout, ref _progressLayout); }
        }

        protected WebView WebView
        {
            get { return this.FindById<WebView>(Resource.Id.web, ref _webView); }
        }

        protected ViewGroup ConnectionError
        {
            get { return this.FindById<ViewGroup>(Resource.Id.connection_error, ref _connectionError); }
        }

        protected ImageButton RetryButton
        {
            get { return this.FindById<ImageButton>(Resource.Id.retry, ref _retryButton); }
        }

        #endregion

        public PayPalActivity()
        {
        }

        public PayPalActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        #region Callbacks

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            if (!_initialized)
                return;

            // The handler hands its messages to this activity's HandleMessage, and the error
            // dialogs get their callback message from it.
            _dialogHandler = new Handler (this);
            // Missing extras leave -1.
            _packetPeriodId = Intent.GetLongExtra(PacketPeriodIdExtra, -1);
            _packetTrialId = Intent.GetLongExtra(PacketTrialIdExtra, -1);

            SetContentView(Resource.Layout.payment_paypal_activity_layout);

            // JavaScript is enabled for the payment pages, and the custom client intercepts the
            // return URLs.
            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(new PayPalWebViewClient(this));

            RetryButton.Click += new EventHandler(RetryButtonClick);
            // Starts on every OnCreate; the declared configuration changes keep a rotation from
            // calling it again.
            RunTransactionAsync();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Android refuses fragment transactions after this point, so error dialogs are no
            // longer shown from here on.
            _isInstanceStateSaved = true;
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        public override void OnBackPressed()
        {
            // Back always returns Canceled and closes, whatever stage the payment has reached.
            SetResult(Result.Canceled);
            Finish();
        }

        #endregion

        private void RunTransactionAsync ()
        {
            new Thread (() => RunTransaction ()).Start ();
        }

        private void RetryButtonClick (object sender, EventArgs e)
        {
            RunTransactionAsync();
        }

        private void RunTransaction()
        {
            // Clears any token from a previous run, so a redirect that brings no token yields
            // null.
            _token = null;

            // Resets the views for this run, including a retry: error panel hidden, progress
            // shown, WebView invisible until a redirect page arrives.
            RunOnUiThread(() => {
                ConnectionError.Visibility = ViewStates.Gone;
                ProgressLayout.Visibility = ViewStates.Visible;
                WebView.Visibility = ViewStates.Invisible;
            });

            try
            {
                // NEW_USER selects the trial start with both ids; any other state selects the
                // recurring start with the period id only.
                bool needTrial = Config.Instance.GetCurrentUnlimitedState().State == Core.Comm.Packets.Responses.Unlimited.UnlimitedState.NEW_USER;
                UnlimitedSvcClient client = new UnlimitedSvcClient(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);

                bool succeed = false;
                if (needTrial)
                    succeed = client.StartPaypalTrial(this, _packetPeriodId, _packetTrialId);
                else
                    succeed = client.StartPaypalRecurring(this, _packetPeriodId);

                RunOnUiThread(() => {
                    if (succeed)
                    {
                        SetResult(Result.Ok);
                        Finish();
                        return;
                    }

                    if (!_isInstanceStateSaved)
                    {
                        OkDialogFragment dialog = new OkDialogFragment(GetString(Resource.String.send_error), null, global::Android.Resource.Drawable.IcDialogAlert, global::Android.Resource.String.Ok);
                        dialog.SetCallback(_dialogHandler.ObtainMessage());
                        dialog.Type = ErrorDialogId;
                        dialog.Show(SupportFragmentManager, ErrorDialogTag);
                    }
                });
            }
            catch (Exception e)
            {
                Core.Utils.Diag.Log.Error("PayPalActivity: {0} {1}", e.Message, e.StackTrace);

                // Releases any thread still waiting in HandlePaypalRedirect, so the event is not
                // left reset.
                _payPalRedirectedEvent.Set();

                RunOnUiThread(() => {

                    if (!_isInstanceStateSaved)
                    {
                        OkDialogFragment dialog = new OkDialogFragment(Reader.I10n.Locale.getExceptionMessage(e), null, global::Android.Resource.Drawable.IcDialogAlert, global::Android.Resource.String.Ok);
                        dialog.SetCallback(_dialogHandler.ObtainMessage());
                        dialog.Type = ErrorDialogId;
                        dialog.Show(SupportFragmentManager, ErrorDialogTag);
                    }

                    // Hides both the page and the progress view after the failure.
                    WebView.Visibility = ViewStates.Gone;
                    ProgressLayout.Visibility = ViewStates.Gone;
                });
            }
        }

        #region IExternalRedirectHandler

        public string HandlePaypalRedirect(string url)
        {
            // Reset before the page loads, so WaitOne blocks until the WebView client reports an
            // outcome.
            _payPalRedirectedEvent.Reset();

            RunOnUiThread(() =>
            {
                ProgressLayout.Visibility = ViewStates.Gone;
                WebView.Visibility = ViewStates.Visible;
                WebView.LoadUrl(url);
            });

            // Blocks the calling thread, so this must not run on the UI thread, where
            // ShouldOverrideUrlLoading sets the event.
            _payPalRedirectedEvent.WaitOne();

            return _token;
        }

        public bool HandlePayuRedirect(string url)
        {
            // Only the PayPal redirect is handled by this activity.
            throw new NotSupportedException();
        }

        #endregion

        #region IHandlerCallback

        public bool HandleMessage(Message msg)
        {
            // An Arg1 equal to ErrorDialogId is the dismissal of an error dialog, whose Type was
            // set to that id.
            if (msg.Arg1 == ErrorDialogId)
            {
                SetResult(Result.Canceled);
                Finish();

                return true;
            }

            return base.HandleMessage(msg);
        }

        #endregion

        #region PayPalWebViewClient

        private class PayPalWebViewClient : WebViewClient
        {
            private PayPalActivity _activity;

            public PayPalWebViewClient(PayPalActivity activity)
            {
                _activity = activity;
            }

            /// <summary>
            /// Runs on the UI thread for each navigation; returning true keeps the WebView from
            /// loading the return URL itself.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (url.StartsWith("http://payments.example/ok/"))
                {
                    // Example: a success URL with query "?token=AB12&x=1" becomes
                    // "token=AB12&x=1", and the token parameter yields AB12.
                    string query = new Uri(url).Query;
                    if (query.StartsWith("?"))
                        query = query.Substring(1);

                    IDictionary<string, string> queryParams = UrlUtils.ParseQuery(query);
                    // A success URL without a token parameter leaves _token as RunTransaction set
                    // it, null.
                    if (queryParams.ContainsKey(PayPalActivity.TokenExtra))
                        _activity._token = queryParams[PayPalActivity.TokenExtra];

                    _activity._payPalRedirectedEvent.Set();

                    return true;
                }
                else if (url.StartsWith("http://payments.example/cancel/"))
                {
                    // Cancel wakes the waiting thread with a null token.
                    _activity._token = null;
                    _activity._payPalRedirectedEvent.Set();

                    return true;
                }

                // Any other URL is loaded by the WebView as usual.
                return false;
            }
        }

        #endregion
    }
}
