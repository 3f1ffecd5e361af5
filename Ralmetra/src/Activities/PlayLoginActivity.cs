using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.AsyncTasks;
using Ralmetra.AsyncTasks.Results;
using Ralmetra.Fragments;
using Ralmetra.Mobile.Localization;
using Button = global::Android.Widget.Button;
using EditText = global::Android.Widget.EditText;
using TextView = global::Android.Widget.TextView;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    /// <summary>
    /// The operator's (Play) sign-in, opened for a result by BaseActivity.LoginWithPlay: runs
    /// PlayLoginAsyncTask (kept in a retained PlayLoginAsyncTaskFragment), which requests a code for
    /// the phone, waits for it by SMS and activates with it. When the SMS is late the code can be
    /// typed in. Closes with Ok once signed in (the caller syncs); a failure shows its error, and
    /// backing out cancels the task and answers Canceled.
    /// </summary>
    [Activity(Name = "ralmetra.activities.PlayLoginActivity")]
    public class PlayLoginActivity : BaseActivity,
        AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.Listener<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult>
    {
        public PlayLoginActivity()
        {
        }

        public PlayLoginActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        protected override bool TryLoginWithPlay => false;

        private PlayLoginAsyncTaskFragment TaskFragment =>
            SupportFragmentManager.FindFragmentByTag(PlayLoginAsyncTaskFragment.Tag) as PlayLoginAsyncTaskFragment;

        private View LoadingLayout => FindViewById<View>(Resource.Id.LoadingLayout);
        private TextView ProgressLabel => FindViewById<TextView>(Resource.Id.ProgressLabel);
        private View TokenLayout => FindViewById<View>(Resource.Id.TokenLayout);
        private EditText TokenEdit => FindViewById<EditText>(Resource.Id.TokenEdit);
        private Button AcceptTokenButton => FindViewById<Button>(Resource.Id.AcceptTokenButton);
        private View ErrorLayout => FindViewById<View>(Resource.Id.ErrorLayout);
        private TextView ErrorText => FindViewById<TextView>(Resource.Id.ErrorText);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!_initialized)
                return;

            SetContentView(Resource.Layout.Layout_PlayLogin);
            AcceptTokenButton.Click += AcceptTokenButton_Click;

            ShowLoading();
            TokenLayout.Visibility = ViewStates.Gone;

            var fragment = TaskFragment;
            if (fragment == null)
            {
                fragment = new PlayLoginAsyncTaskFragment();
                // No container: the fragment only keeps the task.
                SupportFragmentManager.BeginTransaction().Add(0, fragment, PlayLoginAsyncTaskFragment.Tag).Commit();
                // The task reads the phone number from the application.
                fragment.ExecuteTask(ApplicationContext);
            }
            else if (fragment.Task?.LoginStatus == PlayLoginAsyncTask.TaskStatus.TokenTimeout)
            {
                TokenLayout.Visibility = ViewStates.Visible;
            }
            else if (fragment.Task?.LoginStatus == PlayLoginAsyncTask.TaskStatus.Finished && fragment.Task.Result != null)
            {
                // Finished while this screen was being recreated.
                OnPostExecute(fragment.Task, fragment.Task.Result);
            }
        }

        protected override void OnDestroy()
        {
            if (IsFinishing)
            {
                TaskFragment?.Task?.Cancel(true);
            }
            base.OnDestroy();
        }

        private void ShowLoading()
        {
            LoadingLayout.Visibility = ViewStates.Visible;
            ErrorLayout.Visibility = ViewStates.Gone;
            ProgressLabel.Text = StringResources.LoginInProgress;
        }

        private void AcceptTokenButton_Click(object sender, EventArgs e)
        {
            var token = TokenEdit.Text;
            var task = TaskFragment?.Task;
            if (string.IsNullOrWhiteSpace(token) || task == null || task.LoginStatus == PlayLoginAsyncTask.TaskStatus.Finished)
                return;

            HideSoftKeyboard(TokenEdit);
            TokenLayout.Visibility = ViewStates.Gone;
            // The typed code goes the way an SMS's code does.
            task.OnTokenReceived(token);
        }

        #region AsyncTaskFragment listener

        public void OnPreExecute(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.BaseAsyncTask<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult> task)
        {
            ShowLoading();
        }

        public void OnProgressUpdate(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.BaseAsyncTask<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult> task, params Java.Lang.Integer[] values)
        {
            if (values == null || values.Length == 0)
                return;

            // Past the wait for the SMS, the code may be typed in.
            var status = (PlayLoginAsyncTask.TaskStatus)values[values.Length - 1].IntValue();
            TokenLayout.Visibility = status == PlayLoginAsyncTask.TaskStatus.TokenTimeout ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnCancelled(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.BaseAsyncTask<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult> task)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        public void OnPostExecute(AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>.BaseAsyncTask<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult> task, PlayLoginAsyncTaskResult result)
        {
            if (result.LoggedIn)
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }

            LoadingLayout.Visibility = ViewStates.Gone;
            TokenLayout.Visibility = ViewStates.Gone;
            ErrorLayout.Visibility = ViewStates.Visible;
            ErrorText.Text = string.IsNullOrEmpty(result.Error) ? StringResources.login_error_msg : result.Error;
        }

        #endregion
    }
}
