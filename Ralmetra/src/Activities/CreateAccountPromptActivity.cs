/*
 * Asks the user whether to create an account, styled by whether Config.Instance.IsLoggedInPlay is
 * set, and reports the answer to its caller. OnCreate fills in the texts, picks the header color,
 * the Yes-button background and the config and www texts from that flag, and wires both buttons.
 * Yes starts SignUpActivity for result with request code 2, and OnActivityResult finishes this
 * screen with Result.Ok only when that sign-up returns Ok. No finishes at once with
 * Result.Canceled.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Helpers;
using Ralmetra.Reader.Db;
using Ralmetra.Mobile.Localization;
using Android.Content.Res;
using Button = global::Android.Widget.Button;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Asks a user logged in through an operator to create an account. It stays on the back stack
    /// while sign-up runs, so the sign-up result can return to it, and Back is swallowed so the
    /// user must answer.
    /// </summary>
    [Activity(Name="ralmetra.activities.CreateAccountPromptActivity", NoHistory=false)]
    public class CreateAccountPromptActivity : BaseActivity
    {
        public CreateAccountPromptActivity()
        {
        }

        /// <summary>
        /// Binding constructor that the runtime uses when it wraps an existing Java instance of
        /// this activity.
        /// </summary>
        public CreateAccountPromptActivity(System.IntPtr ptr, JniHandleOwnership own)
            : base(ptr, own)
        {
        }

        /// <summary>
        /// The view properties run FindViewById on every access, so they are only usable after
        /// SetContentView in OnCreate.
        /// </summary>
        protected CustomTextView HeaderTextView { get { return FindViewById<CustomTextView>(Resource.Id.headertextview); } }

        protected CustomTextView Step1TextView { get { return FindViewById<CustomTextView>(Resource.Id.step1textview); } }
        protected CustomTextView Step2TextView { get { return FindViewById<CustomTextView>(Resource.Id.step2textview); } }

        protected CustomTextView OneTextView { get { return FindViewById<CustomTextView>(Resource.Id.onetextview); } }
        protected CustomTextView TwoTextView { get { return FindViewById<CustomTextView>(Resource.Id.twotextview); } }

        protected ViewGroup TopBar { get { return FindViewById<ViewGroup>(Resource.Id.topBar); } }

        protected CustomTextView ActivatedTextView { get { return FindViewById<CustomTextView>(Resource.Id.activatedtextview); } }
        protected CustomTextView ConfigTextView { get { return FindViewById<CustomTextView>(Resource.Id.configtextview); } }
        protected CustomTextView WWWTextView { get {return FindViewById<CustomTextView>(Resource.Id.wwwtextview); } }

        protected Button YesButton { get { return FindViewById<Button>(Resource.Id.yesBtn); } }
        protected Button NoButton { get { return FindViewById<Button>(Resource.Id.noBtn); } }

        protected CustomTextView QuestionTextView { get { return FindViewById<CustomTextView>(Resource.Id.questionTextView); } }

        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Request code 2 matches the one used in YesButton_Click. If sign-up returns anything
        /// other than Ok, nothing happens and the prompt stays open so the user can answer again.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 2) 
            {
                // sign up activity
                if ((int)resultCode == (int)Result.Ok)
                {
                    // Passes the successful sign-up on to whoever started this prompt, then closes
                    // it.
                    SetResult(Result.Ok);
                    Finish();
                }
            }
           
            else
            {
                // Results for any other request code go to BaseActivity.
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_createaccountprompt);

          
            // Loaded once here and used for both buttons.
            Typeface dfb = TypefaceManager.Get("DroidSerif-Bold.ttf");

            // This one flag drives every branch below: header color and text, Yes-button
            // background, config text and www text.
            bool playLogin = Config.Instance.IsLoggedInPlay;

            // ResourcesCompat.GetColor with a null theme returns the packed ARGB int of the chosen
            // color resource, which is wrapped into a Color.
            global::Android.Graphics.Color headerColor = new global::Android.Graphics.Color(global::Android.Support.V4.Content.Res.ResourcesCompat.GetColor(Resources, playLogin ? Resource.Color.greencolor : Resource.Color.samsungcolor, null));

            // The header, the number labels and the step texts all share the color chosen above.
            HeaderTextView.SetTextColor(headerColor);
            OneTextView.SetTextColor(headerColor);
            TwoTextView.SetTextColor(headerColor);

            Step1TextView.SetTextColor(headerColor);
            Step2TextView.SetTextColor(headerColor);

            Step1TextView.Text = StringResources.CreateAccountPromptConfigStep1;
            Step2TextView.Text = StringResources.CreateAccountPromptConfigStep2;

            WWWTextView.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.CreateAccountPromptPlayWWW);
            QuestionTextView.Text = StringResources.CreateAccountPromptQuestion;
            
            YesButton.Text = StringResources.CreateAccountPromptYes;
            NoButton.Text = StringResources.CreateAccountPromptNo;
            ActivatedTextView.Text = StringResources.CreateAccountPromptActivated;
           
            // Only this branch sets the header text and makes the header visible. Otherwise the
            // header keeps whatever the layout defines.
            if (playLogin)
            {
                HeaderTextView.Text = StringResources.CreateAccountPromptPlayHeader;
                HeaderTextView.Visibility = ViewStates.Visible;
                YesButton.SetBackgroundResource(Resource.Drawable.cirlce_green_button);
                WWWTextView.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.CreateAccountPromptPlayWWW);
                ConfigTextView.Text = StringResources.CreateAccountPromptPlayConfig;
            }
            else
            {
                // The other login path uses the orange button and its own www and config strings.
                YesButton.SetBackgroundResource(Resource.Drawable.cirlce_orange_button);
                WWWTextView.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.CreateAccountPromptSamsungWWW);
                ConfigTextView.Text = StringResources.CreateAccountPromptSamsungConfig;
            }

            YesButton.SetTypeface(dfb, TypefaceStyle.Bold);
            NoButton.SetTypeface(dfb, TypefaceStyle.Bold);

            YesButton.Click += YesButton_Click;
            NoButton.Click += NoButton_Click;

            // SetTopBarBackground comes from BaseActivity.
            SetTopBarBackground(TopBar);
        }

        private void YesButton_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(SignUpActivity));
            // With SingleTop, an existing SignUpActivity at the top of the stack is reused instead
            // of a second one being stacked.
            intent.SetFlags(ActivityFlags.SingleTop);
            // OnActivityResult recognises the sign-up result by this request code.
            StartActivityForResult(intent, 2);
        }

        private void NoButton_Click(object sender, System.EventArgs e)
        {
            // Canceled tells the caller that the user declined to create an account.
            SetResult(Result.Canceled);
            Finish();
        }

    }
}
