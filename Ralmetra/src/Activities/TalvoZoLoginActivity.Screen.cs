using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ralmetra.Fragments;
using Ralmetra.Mobile.Localization;
using TextView = global::Android.Widget.TextView;
using View = global::Android.Views.View;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities
{
    using UrlTaskFragment = AsyncTaskFragment<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult, TalvoZoLoginUrlRequestAsyncTask>;
    using LoginTaskFragment = AsyncTaskFragment<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult, TalvoZoLoginAsyncTask>;

    /// <summary>
    /// The operator's (TalvoZo) sign-in, opened for a result by BaseActivity.LoginWithTalvoZo once
    /// its terms are accepted: asks the server for the operator's sign-in page
    /// (TalvoZoLoginUrlRequestAsyncTask), shows it in a web view, and when the page sends the
    /// browser on with a "token" parameter activates the device with that token
    /// (TalvoZoLoginAsyncTask). Closes with Ok once activated (the caller syncs); an error is shown
    /// and the screen closes with Canceled. Both tasks live in retained fragments.
    /// </summary>
    [Activity(Name = "ralmetra.activities.TalvoZoLoginActivity")]
    public class TalvoZoLoginActivity : BaseActivity,
        UrlTaskFragment.Listener<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult>,
        LoginTaskFragment.Listener<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult>
    {
        private const string TokenParameter = "token";

        private WebView _webView;

        public TalvoZoLoginActivity()
        {
        }

        public TalvoZoLoginActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        protected override bool TryLoginWithTalvoZo => false;

        private TalvoZoLoginUrlRequestAsyncTaskFragment UrlFragment =>
            SupportFragmentManager.FindFragmentByTag(TalvoZoLoginUrlRequestAsyncTaskFragment.Tag) as TalvoZoLoginUrlRequestAsyncTaskFragment;

        private TalvoZoLoginAsyncTaskFragment LoginFragment =>
            SupportFragmentManager.FindFragmentByTag(TalvoZoLoginAsyncTaskFragment.Tag) as TalvoZoLoginAsyncTaskFragment;

        private FrameLayout WebViewFrame => FindViewById<FrameLayout>(Resource.Id.WebViewFrame);
        private View ProgressLayout => FindViewById<View>(Resource.Id.ProgressLayout);
        private TextView ProgressText => FindViewById<TextView>(Resource.Id.ProgressText);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!_initialized)
                return;

            SetContentView(Resource.Layout.Layout_TalvoZoLogin);

            _webView = new WebView(this);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.SetWebViewClient(new TokenWebViewClient(this));
            _webView.Visibility = ViewStates.Gone;
            WebViewFrame.AddView(_webView);

            ShowProgress();

            var urlFragment = UrlFragment;
            if (urlFragment == null)
            {
                urlFragment = new TalvoZoLoginUrlRequestAsyncTaskFragment();
                // No container: the fragment only keeps the task.
                SupportFragmentManager.BeginTransaction().Add(0, urlFragment, TalvoZoLoginUrlRequestAsyncTaskFragment.Tag).Commit();
                urlFragment.ExecuteTask();
            }
            else if (LoginFragment?.Task?.Result is TalvoZoLoginAsyncTaskResult loginResult)
            {
                // Activated, or failed, while this screen was being recreated.
                OnPostExecute(LoginFragment.Task, loginResult);
            }
            else if (LoginFragment == null && urlFragment.Task?.Result is TalvoZoLoginUrlRequestAsyncTaskResult urlResult)
            {
                OnPostExecute(urlFragment.Task, urlResult);
            }
        }

        protected override void OnDestroy()
        {
            if (IsFinishing)
            {
                UrlFragment?.Task?.Cancel(true);
                LoginFragment?.Task?.Cancel(true);
            }
            base.OnDestroy();
        }

        private void ShowProgress()
        {
            ProgressLayout.Visibility = ViewStates.Visible;
            ProgressText.Text = StringResources.LoginInProgress;
        }

        /// <summary>
        /// The page sent the browser on with the operator's token: the device is activated with it
        /// (once).
        /// </summary>
        private void OnTokenReceived(string token)
        {
            if (LoginFragment != null)
                return;

            _webView.StopLoading();
            _webView.Visibility = ViewStates.Gone;
            ShowProgress();

            var loginFragment = new TalvoZoLoginAsyncTaskFragment();
            SupportFragmentManager.BeginTransaction().Add(0, loginFragment, TalvoZoLoginAsyncTaskFragment.Tag).Commit();
            loginFragment.ExecuteTask(new Java.Lang.String(token));
        }

        private void ShowErrorAndClose(string error)
        {
            ProgressLayout.Visibility = ViewStates.Gone;
            DialogService.ShowMessageDialog(string.IsNullOrEmpty(error) ? StringResources.login_error_msg : error, StringResources.Ok)
                .Subscribe(_ =>
                {
                    SetResult(Result.Canceled);
                    Finish();
                });
        }

        #region Sign-in page address task

        public void OnPreExecute(UrlTaskFragment.BaseAsyncTask<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult> task)
        {
            ShowProgress();
        }

        public void OnProgressUpdate(UrlTaskFragment.BaseAsyncTask<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult> task, params Java.Lang.Void[] values)
        {
        }

        public void OnCancelled(UrlTaskFragment.BaseAsyncTask<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult> task)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        public void OnPostExecute(UrlTaskFragment.BaseAsyncTask<Java.Lang.Void, Java.Lang.Void, TalvoZoLoginUrlRequestAsyncTaskResult> task, TalvoZoLoginUrlRequestAsyncTaskResult result)
        {
            if (!result.Succeed || string.IsNullOrEmpty(result.RedirectUrl))
            {
                ShowErrorAndClose(result.Error);
                return;
            }

            _webView.LoadUrl(result.RedirectUrl);
        }

        #endregion

        #region Activation task

        public void OnPreExecute(LoginTaskFragment.BaseAsyncTask<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult> task)
        {
            ShowProgress();
        }

        public void OnProgressUpdate(LoginTaskFragment.BaseAsyncTask<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult> task, params Java.Lang.Void[] values)
        {
        }

        public void OnCancelled(LoginTaskFragment.BaseAsyncTask<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult> task)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        public void OnPostExecute(LoginTaskFragment.BaseAsyncTask<Java.Lang.String, Java.Lang.Void, TalvoZoLoginAsyncTaskResult> task, TalvoZoLoginAsyncTaskResult result)
        {
            if (result.Activated)
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }

            ShowErrorAndClose(result.Error);
        }

        #endregion

        private class TokenWebViewClient : WebViewClient
        {
            private readonly WeakReference<TalvoZoLoginActivity> _activity;

            public TokenWebViewClient(TalvoZoLoginActivity activity)
            {
                _activity = new WeakReference<TalvoZoLoginActivity>(activity);
            }

            public override void OnPageStarted(WebView view, string url, global::Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                var token = string.IsNullOrEmpty(url) ? null : global::Android.Net.Uri.Parse(url).GetQueryParameter(TokenParameter);
                if (!string.IsNullOrEmpty(token) && _activity.TryGetTarget(out var activity) && !activity.IsFinishing)
                {
                    activity.OnTokenReceived(token);
                }
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                if (_activity.TryGetTarget(out var activity) && !activity.IsFinishing && activity.LoginFragment == null)
                {
                    activity.ProgressLayout.Visibility = ViewStates.Gone;
                    view.Visibility = ViewStates.Visible;
                }
            }
        }
    }
}
