using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Fragments;
using Ralmetra.Reader.Db;
using Ralmetra.Services;
using LM = Ralmetra.Mobile.Localization;
using Button = global::Android.Widget.Button;
using CheckBox = global::Android.Widget.CheckBox;
using EditText = global::Android.Widget.EditText;

namespace Ralmetra.Activities
{
    /// <summary>
    /// The account creation screen that the login screen and both account prompts open for a result:
    /// it sends the form to SignUpService and closes with Ok once the service reports the account
    /// made (the registration signs the device in), so the caller ends signed in.
    /// </summary>
    [Activity(Name = "ralmetra.activities.SignUpActivity", WindowSoftInputMode = SoftInput.StateHidden)]
    public class SignUpActivity : BaseActivity
    {
        private const string TopBarTag = "SignUpTopBarFragment";

        private SignUpReceiver _signUpReceiver;

        public SignUpActivity()
        {
        }

        public SignUpActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        private SignUpTopBar TopBarFragment => SupportFragmentManager.FindFragmentByTag(TopBarTag) as SignUpTopBar;
        private TextView TitleCaption => FindViewById<TextView>(Resource.Id.SignUpTitleCaption);
        private TextView LoginCaption => FindViewById<TextView>(Resource.Id.SignUpLoginCaption);
        private TextView PasswordCaption => FindViewById<TextView>(Resource.Id.SignUpPasswordCaption);
        private EditText LoginEditText => FindViewById<EditText>(Resource.Id.UserLogin);
        private EditText EmailEditText => FindViewById<EditText>(Resource.Id.UserEmail);
        private EditText PasswordEditText => FindViewById<EditText>(Resource.Id.UserPassword);
        private CheckBox AcceptNewsletter => FindViewById<CheckBox>(Resource.Id.AcceptNewsletter);
        private CheckBox AcceptBookMole => FindViewById<CheckBox>(Resource.Id.AcceptBookMole);
        private Button CreateAccountButton => FindViewById<Button>(Resource.Id.CreateAccount);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!_initialized)
                return;

            // Signed in meanwhile (e.g. by another screen): nothing to create.
            if (Config.Instance.IsLoggedInRalmetra)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            SetContentView(Resource.Layout.Layout_SignUp);

            if (TopBarFragment == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.SignUpTopBar, new SignUpTopBar(), TopBarTag)
                    .Commit();
            }

            CreateAccountButton.Click += CreateAccountButton_Click;
        }

        protected override void OnStart()
        {
            base.OnStart();
            var backButton = TopBarFragment?.BackButton;
            if (backButton != null)
            {
                backButton.Click -= BackButton_Click;
                backButton.Click += BackButton_Click;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            TitleCaption.Text = LM.StringResources.CreateAccount;
            LoginCaption.Text = LM.StringResources.UserNameHint;
            PasswordCaption.Text = LM.StringResources.PasswordHint;
            CreateAccountButton.Text = LM.StringResources.CreateAccount;

            _signUpReceiver = new SignUpReceiver(this);
            RegisterReceiver(_signUpReceiver, new IntentFilter(SignUpService.SignUpAction));

            // The service's answer may have come while this screen was paused.
            if (!SignUpService.IsSigningUp)
            {
                DialogService.HideProgressDialog();
                if (Config.Instance.IsLoggedInRalmetra)
                {
                    OnSignedUp();
                }
            }
        }

        protected override void OnPause()
        {
            if (_signUpReceiver != null)
            {
                UnregisterReceiver(_signUpReceiver);
                _signUpReceiver = null;
            }
            base.OnPause();
        }

        private void CreateAccountButton_Click(object sender, EventArgs e)
        {
            if (SignUpService.IsSigningUp)
                return;

            if (string.IsNullOrWhiteSpace(LoginEditText.Text))
            {
                DialogService.ShowToast(LM.StringResources.LoginEmptyWarning, 2000);
                LoginEditText.RequestFocusFromTouch();
                return;
            }

            if (string.IsNullOrWhiteSpace(EmailEditText.Text))
            {
                DialogService.ShowToast(LM.StringResources.EmailEmptyWarning, 2000);
                EmailEditText.RequestFocusFromTouch();
                return;
            }

            if (string.IsNullOrEmpty(PasswordEditText.Text))
            {
                DialogService.ShowToast(LM.StringResources.PasswordEmptyWarning, 2000);
                PasswordEditText.RequestFocusFromTouch();
                return;
            }

            HideSoftKeyboard(LoginEditText);
            DialogService.ShowProgressDialog(null, LM.StringResources.LoadingInProgress);

            var intent = new Intent(this, typeof(SignUpService));
            intent.SetAction(SignUpService.SignUpAction);
            intent.PutExtra(SignUpService.LoginExtra, LoginEditText.Text.Trim());
            intent.PutExtra(SignUpService.EmailExtra, EmailEditText.Text.Trim());
            intent.PutExtra(SignUpService.PasswordExtra, PasswordEditText.Text);
            intent.PutExtra(SignUpService.NewsletterExtra, AcceptNewsletter.Checked);
            intent.PutExtra(SignUpService.BookMoleExtra, AcceptBookMole.Checked);
            ApplicationContext.StartService(intent);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            HideSoftKeyboard(LoginEditText);
            SetResult(Result.Canceled);
            Finish();
        }

        private void OnSignUpFinished(bool succeeded, string error)
        {
            DialogService.HideProgressDialog();
            if (succeeded)
            {
                OnSignedUp();
            }
            else
            {
                DialogService.ShowMessageDialog(string.IsNullOrEmpty(error) ? LM.StringResources.protocol_error : error,
                    LM.StringResources.Ok).Subscribe();
            }
        }

        private void OnSignedUp()
        {
            SyncService.Sync(ApplicationContext, true);
            SetResult(Result.Ok);
            Finish();
        }

        private class SignUpReceiver : ActivityBroadcastReceiver<SignUpActivity>
        {
            public SignUpReceiver(SignUpActivity activity) : base(activity)
            {
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var succeeded = intent.GetBooleanExtra(SignUpService.SucceeedExtra, false);
                var error = intent.GetStringExtra(SignUpService.ErrorExtra);
                TryExecute(activity => activity.OnSignUpFinished(succeeded, error));
            }
        }
    }
}
