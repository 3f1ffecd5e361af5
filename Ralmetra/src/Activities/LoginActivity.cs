/*
 * Shows a sign-in screen and reports the outcome to the activity that started it through
 * SetResult. It returns Ok after a successful sign-in, and Canceled when the user cancels or
 * Config already reports a Ralmetra login. OnCreate inflates the layout, sets fonts and wires the
 * handlers, and OnResume fills the captions from LM.StringResources and hides the alternative
 * login buttons. Text and focus events on the login and password fields decide when their hint
 * labels show. Finishing with Ok happens in OnLoginFinished, in OnActivityResult for child
 * activities, or in OnPlusLoginDialogDismissed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Extensions;
using Ralmetra.Mobile.I18n;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Utils.Configuration;
using Ralmetra.Services;
using Uri = Android.Net.Uri;
using LM = Ralmetra.Mobile.Localization;
using Button = global::Android.Widget.Button;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    /// <summary>
    /// StateHidden keeps the soft keyboard closed when the screen opens, and the explicit Name
    /// fixes the Java class name that intents and the manifest refer to.
    /// </summary>
    [Activity(Name = "ralmetra.activities.LoginActivity", WindowSoftInputMode = SoftInput.StateHidden)]
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// Counts focus changes on the login field; only the value 0 is treated specially, to pick
        /// the first focus change.
        /// </summary>
        private int _loginFocusCounter;

        public LoginActivity()
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses when it wraps an existing Java instance of this
        /// activity.
        /// </summary>
        public LoginActivity(IntPtr ptr, JniHandleOwnership own) : base(ptr, own)
        {
        }

        /// <summary>
        /// Each of these properties calls FindViewById on every read, so they return null until
        /// SetContentView has run in OnCreate.
        /// </summary>
        private Button CancelButton {get { return FindViewById<Button>(Resource.Id.btnCancel);}}
        private Button LoginButton {get { return FindViewById<Button>(Resource.Id.btnLogIn);}}
        private Button SignUpButton {get { return FindViewById<Button>(Resource.Id.btnCreateAccount);}}
        private RelativeLayout TalvoZoLoginButton { get { return FindViewById<RelativeLayout>(Resource.Id.TalvoZoLoginButton); } }
        private RelativeLayout PlayLoginButton { get { return FindViewById<RelativeLayout>(Resource.Id.PlayLoginButton); } }
        private RelativeLayout PlusLoginButton { get { return FindViewById<RelativeLayout>(Resource.Id.PlusLoginButton); } }
        private TextView PlusLoginButtonCaption1 {get { return FindViewById<TextView>(Resource.Id.PlusLoginButtonCaption1);}}
        private TextView PlusLoginButtonCaption2 {get { return FindViewById<TextView>(Resource.Id.PlusLoginButtonCaption2);}}
        private EditText LoginEditText { get { return FindViewById<EditText>(Resource.Id.edLogin); } }
        private EditText PasswordEditText { get { return FindViewById<EditText>(Resource.Id.edPassword); } }
        private TextView LoginHint { get { return FindViewById<TextView>(Resource.Id.lbUserNameHint); } }
        private TextView PasswordHint { get { return FindViewById<TextView>(Resource.Id.lbPasswordHint); } }
        private TextView LoginCommunicateCaption { get { return FindViewById<TextView>(Resource.Id.LoginCommunicateCaption); } }
        private TextView LoginDesc1Caption { get { return FindViewById<TextView>(Resource.Id.LoginDesc1Caption); } }
        private TextView LoginDesc2Caption { get { return FindViewById<TextView>(Resource.Id.LoginDesc2Caption); } }
        private TextView TalvoZoLoginButtonCaption { get { return FindViewById<TextView>(Resource.Id.TalvoZoLoginButtonCaption); } }
        private TextView PlayLoginButtonCaption { get { return FindViewById<TextView>(Resource.Id.PlayLoginButtonCaption); } }
        private TextView ForgotPassword { get { return FindViewById<TextView>(Resource.Id.tvForgotYourPassword); } }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Returns before any view setup when the base flag _initialized is false, so no
            // handlers are attached in that case.
            if (!_initialized)
                return;

            // An existing Ralmetra login ends the screen at once with Canceled, before the layout
            // is inflated.
            if (Config.Instance.IsLoggedInRalmetra)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            SetContentView(Resource.Layout.LoginLayout_1);

            // One bold serif typeface is applied to the three buttons, both Plus captions and the
            // forgot-password link.
            var normalTypeface = TypefaceManager.Get("DroidSerif-Bold.ttf");
            SignUpButton.SetTypeface(normalTypeface, TypefaceStyle.Bold);
            LoginButton.SetTypeface(normalTypeface, TypefaceStyle.Bold);
            CancelButton.SetTypeface(normalTypeface, TypefaceStyle.Bold);
            PlusLoginButtonCaption1.SetTypeface(normalTypeface, TypefaceStyle.Bold);
            PlusLoginButtonCaption2.SetTypeface(normalTypeface, TypefaceStyle.Bold);
            ForgotPassword.SetTypeface(normalTypeface, TypefaceStyle.Bold);

            var view = FindViewById(Resource.Id.LoginInputLayout);
            // Dispose releases only the managed wrapper from this lookup; the native view stays in
            // the layout.
            view.FixRepeatsInLayerBackground();
            view.Dispose();

            // Text-change handlers show a hint whenever its field is empty, while the focus
            // handlers also take focus into account.
            LoginEditText.AfterTextChanged += LoginEditText_AfterTextChanged;
            PasswordEditText.AfterTextChanged += PasswordEditText_AfterTextChanged;

            LoginEditText.FocusChange += LoginEditText_FocusChange;
            PasswordEditText.FocusChange += PasswordEditText_FocusChange;

            // Width is read here during OnCreate, and that value becomes the maximum width of each
            // field.
            LoginEditText.SetMaxWidth(LoginEditText.Width);
            PasswordEditText.SetMaxWidth(PasswordEditText.Width);

            LoginButton.Click += LoginButtonClick;
            CancelButton.Click += CancelButtonClick;
            SignUpButton.Click += SignUpButtonClick;
            TalvoZoLoginButton.Click += TalvoZoLoginButton_Click;
            PlayLoginButton.Click += PlayLoginButton_Click;
            PlusLoginButton.Click += PlusLoginButton_Click;
            ForgotPassword.Click += ForgotPassword_Click;

            if (Config.Instance.IsLoggedInSamsung || Config.Instance.IsLoggedInPlay || Config.Instance.IsLoggedInTalvoZo || Config.Instance.IsLoggedInPlus)
            {
                TalvoZoLoginButton.Visibility = ViewStates.Gone;
                PlayLoginButton.Visibility = ViewStates.Gone;
            }
            else
            {
                TalvoZoLoginButton.Visibility = ViewStates.Gone;
                PlayLoginButton.Visibility = ViewStates.Gone;
                
            }

        }

        protected override void OnResume()
        {
            base.OnResume();

            if (Config.Instance.IsLoggedInSamsung || Config.Instance.IsLoggedInPlay || Config.Instance.IsLoggedInTalvoZo || Config.Instance.IsLoggedInPlus)
            {
                TalvoZoLoginButton.Visibility = ViewStates.Gone;
                PlayLoginButton.Visibility = ViewStates.Gone;
            }
            else
            {
                TalvoZoLoginButton.Visibility = ViewStates.Gone;
                PlayLoginButton.Visibility = ViewStates.Gone;
                
            }

            // The Plus login button is hidden on every resume, whatever the login state.
            PlusLoginButton.Visibility = ViewStates.Gone;

            // Captions are assigned on every resume, so each return to the screen reads the
            // strings LM.StringResources holds at that moment.
            LoginCommunicateCaption.Text = LM.StringResources.LoginCommunicate;
            LoginDesc1Caption.Text = LM.StringResources.LoginDesc1;
            LoginDesc2Caption.Text = LM.StringResources.LoginDesc2;
            PasswordHint.Text = LM.StringResources.PasswordHint;
            LoginHint.Text = LM.StringResources.UserNameHint;
            SignUpButton.Text = LM.StringResources.CreateAccount;
            LoginButton.Text = LM.StringResources.log_in;
            CancelButton.Text = LM.StringResources.Cancel;
            PlusLoginButtonCaption1.Text = LM.StringResources.log_in;
            PlusLoginButtonCaption2.Text = LM.StringResources.WithPlus;
            TalvoZoLoginButtonCaption.Text = LM.StringResources.LoginWith;
            PlayLoginButtonCaption.Text = LM.StringResources.LoginWith;

            SpannableString content = new SpannableString(LM.StringResources.ForgotYourPassword);
            // The underline spans the whole text, from 0 to its length, with no span flags.
            content.SetSpan(new UnderlineSpan(), 0, content.Length(), 0);
            ForgotPassword.TextFormatted = content;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only Ok results finish this screen. For 5 and 6 the base handler runs first, while 2
            // finishes without calling it.
            switch (requestCode)
            {
                // For a non-Ok result the break leaves the switch without calling the base
                // handler.
                case 5:
                    {
                        if (resultCode == Result.Ok)
                        {
                            base.OnActivityResult(requestCode, resultCode, data);
                            
                            SetResult(Result.Ok);
                            Finish();
                            return;
                        }
                        break;
                    }
                case 6:
                    {
                        if (resultCode == Result.Ok)
                        {
                            base.OnActivityResult(requestCode, resultCode, data);

                            SetResult(Result.Ok);
                            Finish();
                            return;
                        }
                        break;
                    }
                // 2 is the request code SignUpButtonClick uses for SignUpActivity.
                case 2:
                    {
                        if (resultCode == Result.Ok)
                        {
                            SetResult(Result.Ok);
                            Finish();
                            return;
                        }
                        break;
                    }
                // Here the result code is ignored and Config decides: a Plus login finishes with
                // Ok, otherwise the base handler gets the result.
                case 8:
                    {
                        if (Config.Instance.IsLoggedInPlus)
                        {
                            SetResult(Result.Ok);
                            Finish();
                            return;
                        }
                        else
                            base.OnActivityResult(requestCode, resultCode, data);
                        break;
                    }
                default:
                    {
                        base.OnActivityResult(requestCode, resultCode, data);
                        break;
                    }
            }
        }

        private void SignUpButtonClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SignUpActivity));
            // SingleTop reuses an existing SignUpActivity at the top of the stack instead of
            // stacking a second one.
            intent.SetFlags(ActivityFlags.SingleTop);
            StartActivityForResult(intent, 2);
        }

        private void PasswordEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // The hint shows only when the field loses focus while empty. Gaining focus, or
            // leaving text in the field, hides it.
            PasswordHint.Visibility = (!e.HasFocus && PasswordEditText.Length() == 0) ? ViewStates.Visible : ViewStates.Gone;
        }

        private void LoginEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // On the first focus change with an empty field, the hint stays visible even when the
            // field gains focus. For example, the first focus gain with the counter at 0 shows the
            // hint, and a later gain with the counter at 1 hides it.
            if (_loginFocusCounter == 0 && LoginEditText.Length() == 0)
            {
                //workaround dla bledu poszerzania
                LoginHint.Visibility =  ViewStates.Visible;        
            }
            else
            {
                // After that first change the login hint follows the same rule as the password
                // hint.
                LoginHint.Visibility = (!e.HasFocus && LoginEditText.Length() == 0) ? ViewStates.Visible : ViewStates.Gone;
            }
            ++_loginFocusCounter;
        }

        private void PasswordEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Typing hides the hint at once, and clearing the field shows it again, whatever the
            // focus.
            PasswordHint.Visibility = (PasswordEditText.Length() == 0) ? ViewStates.Visible : ViewStates.Gone;
        }

        private void LoginEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            LoginHint.Visibility = (LoginEditText.Length() == 0) ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnLoginFinished(object sender, LoginFinishedEventArgs e)
        {
            // The base handler runs first. A failed login leaves the screen open with no result
            // set here.
            base.OnLoginFinished(sender, e);

            if (e.Succeeded)
            {
                // On success a sync is started with the application context, the keyboard is
                // closed, and the screen ends with Ok.
                SyncService.Sync(ApplicationContext, true);
                HideSoftKeyboard(LoginEditText);
                SetResult(Result.Ok);
                Finish();
            }
        }

        
        private void CancelButtonClick(object sender, EventArgs e)
        {
            // Closes the keyboard before finishing so it does not stay open over the previous
            // screen.
            HideSoftKeyboard(LoginEditText);
            SetResult(Result.Canceled);
            Finish();
        }

        private void LoginButtonClick(object sender, EventArgs e)
        {
            // IsNullOrEmpty rejects only empty text, so a login made of spaces passes. The focus
            // moves to the field that failed the check.
            if (string.IsNullOrEmpty(LoginEditText.Text))
            {
                DialogService.ShowToast(LM.StringResources.LoginEmptyWarning, 2000);
                LoginEditText.RequestFocusFromTouch();
                return;
            }

            if (string.IsNullOrEmpty(PasswordEditText.Text))
            {
                DialogService.ShowToast(LM.StringResources.PasswordEmptyWarning, 2000);
                PasswordEditText.RequestFocusFromTouch();
                return;
            }
            
            // Both values are passed exactly as typed, without trimming.
            LoginAsync(LoginEditText.Text, PasswordEditText.Text);
        }

        void TalvoZoLoginButton_Click(object sender, EventArgs e)
        {
            LoginWithTalvoZo(true);
        }

        void PlayLoginButton_Click(object sender, EventArgs e)
        {
            LoginWithPlay(true);
        }

        void PlusLoginButton_Click(object sender, EventArgs e)
        {
            LoginWithBralelor(true);
        }

        public override void OnPlusLoginDialogDismissed(DialogResult result)
        {
            // A positive dismissal alone is not enough; Config must also report a Ralmetra login
            // before the screen finishes with Ok.
            if (result == DialogResult.Positive && Config.Instance.IsLoggedInRalmetra)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        private void ForgotPassword_Click(object sender, EventArgs e)
        {
            // The country from Config picks the reset page path: Germany gets its own path, and
            // every other country, including an unmatched code, keeps the default.
            var country = CountryConvert.FromISOCode(Config.Instance.Country);

            var forgotPasswordAddress = "konto/reset-hasla/?rwd=1";
            if (country == Country.Germany)
            {
                forgotPasswordAddress = "konto/passwort-zuruecksetzen/?rwd=1";
            }
            // The link is built from the current server's SyncHost over https, so it follows the
            // server chosen in Configurator.
            var browserIntent = new Intent(Intent.ActionView, Uri.Parse("https://" + Configurator.CurrentServerSettings.SyncHost + "/" + forgotPasswordAddress));

            // Starting the browser only when some activity resolves the intent avoids the
            // exception Android throws when nothing can handle it. If none resolves, the tap does
            // nothing.
            if (browserIntent.ResolveActivity(PackageManager) != null)
            {
                StartActivity(browserIntent);
            }
        }


    }
}
