/*
 * Asks the user whether to create an account, with colours, texts and the Yes button background
 * chosen by whether Config reports a play login. Yes opens SignUpActivity for a result. Only an Ok
 * result from sign-up makes this prompt return Ok and close, while No returns Canceled at once.
 * The back key is ignored, so those two buttons are the only ways out. Each view property resolves
 * its view through the FindById extension, passing its backing field by reference.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Ralmetra.Reader.Db;
using Ralmetra.Helpers;
using Ralmetra.Extensions;
using Button = global::Android.Widget.Button;

namespace Ralmetra.Activities
{
    /// <summary>
    /// The prompt stays on the back stack while sign-up runs, so the sign-up result can return to it.
    /// </summary>
    [Activity (NoHistory = false)]
    public class CreateAccountPrompt : BaseActivity
    {
        /// <summary>
        /// Request code for the SignUpActivity launch; OnActivityResult matches on it to tell the
        /// sign-up result apart from any other.
        /// </summary>
        private const int CreateAccountRequestCode = 2;

        private ViewGroup _topBar;
        private CustomTextView _wwwTextView;
        private CustomTextView _activatedTextView;
        private CustomTextView _configTextView;

        private Button _yesButton;
        Button _noButton;
        CustomTextView _step1TextView;
        CustomTextView _step2TextView;
        CustomTextView _oneTextView;
        CustomTextView _twoTextView;
        CustomTextView headerTextView;

        public CreateAccountPrompt ()
        {
        }

        public CreateAccountPrompt (IntPtr ptr, global::Android.Runtime.JniHandleOwnership own) : base (ptr, own)
        {
        }

        /// <summary>
        /// Each view property looks up an id from the create_account_prompt layout, so the
        /// properties can only be used after OnCreate has set that content view.
        /// </summary>
        protected CustomTextView HeaderTextView
        {
            get { return this.FindById<CustomTextView> (Resource.Id.header_text, ref headerTextView); }
        }

        protected CustomTextView Step1TextView
        {
            get { return this.FindById<CustomTextView>(Resource.Id.step1_text, ref _step1TextView); }
        }

        protected CustomTextView Step2TextView
        {
            get { return this.FindById<CustomTextView>(Resource.Id.step2_text, ref _step2TextView); }
        }

        protected CustomTextView OneTextView
        {
            get { return this.FindById<CustomTextView>(Resource.Id.one_text, ref _oneTextView); }
        }

        protected CustomTextView TwoTextView
        {
            get { return this.FindById<CustomTextView>(Resource.Id.two_text, ref _twoTextView); }
        }

        protected ViewGroup TopBar
        {
            get { return this.FindById<ViewGroup>(Resource.Id.top_bar, ref _topBar); }
        }

        protected CustomTextView ActivatedTextView
        {
            get { return this.FindById<CustomTextView> (Resource.Id.activated_text, ref _activatedTextView); }
        }

        protected CustomTextView ConfigTextView
        {
            get { return this.FindById<CustomTextView> (Resource.Id.config_text, ref _configTextView); }
        }

        protected CustomTextView WWWTextView
        {
            get { return this.FindById<CustomTextView> (Resource.Id.www_text, ref _wwwTextView); }
        }

        protected Button YesButton
        {
            get { return this.FindById<Button> (Resource.Id.yes_button, ref _yesButton); }
        }

        protected Button NoButton
        {
          get { return this.FindById<Button>(Resource.Id.no_button, ref _noButton); }
        }

        #region Callbacks

        /// <summary>
        /// Left empty so the back key does nothing; the caller only gets a result through the Yes
        /// or No buttons.
        /// </summary>
        public override void OnBackPressed ()
        {
        }

        protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
        {
            // A sign-up that ends with anything other than Ok, such as Canceled, falls through and
            // leaves the prompt open so the user can choose again; other request codes go to the
            // base class.
            if (requestCode == CreateAccountRequestCode)
            {
                if (resultCode == Result.Ok)
                {
                    // Passes the sign-up success on to the activity that started this prompt
                    // before closing.
                    SetResult (Result.Ok);
                    Finish ();
                }
            }
            else
                base.OnActivityResult (requestCode, resultCode, data);
        }
        #endregion

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            // Must come before any view property is read, since they all search this layout.
            SetContentView(Resource.Layout.create_account_prompt);

            global::Android.Graphics.Typeface typeface = TypefaceManager.Get("DroidSerif-Bold.ttf");

            // Play mode picks the baby_bear colour for the header, digit and step texts; otherwise
            // light_blue_5 is used.
            bool playMode = Config.Instance.IsLoggedInPlay;

            global::Android.Graphics.Color cc = new global::Android.Graphics.Color(this.Resources.GetColor (playMode? Resource.Color.baby_bear : Resource.Color.light_blue_5));

            HeaderTextView.SetTextColor(cc);
            OneTextView.SetTextColor(cc);
            TwoTextView.SetTextColor(cc);
            Step1TextView.SetTextColor(cc);
            Step2TextView.SetTextColor(cc);

            ActivatedTextView.Text = GetString(Resource.String.conf_activated);

            // Only the play branch sets the header text and makes it visible; otherwise the header
            // keeps the visibility it has in the layout.
            if (Config.Instance.IsLoggedInPlay)
            {
                HeaderTextView.Text = GetString (Resource.String.conf_title_play);
                HeaderTextView.Visibility = ViewStates.Visible;
                YesButton.SetBackgroundResource (Resource.Drawable.orange_button_selector);
                // The prompt string is converted to formatted HTML, so markup in the resource is
                // rendered rather than shown as text.
                WWWTextView.TextFormatted = FormatHelper.GetFormattedHtmlFromResource(this, Resource.String.conf_prompt_play);
                ConfigTextView.Text = GetString (Resource.String.conf_device_play);
            }
            else
            {
                YesButton.SetBackgroundResource (Resource.Drawable.blue_button_selector);
                WWWTextView.TextFormatted = FormatHelper.GetFormattedHtmlFromResource(this, Resource.String.conf_prompt);
                ConfigTextView.Text = GetString (Resource.String.conf_device);
            }

            YesButton.SetTypeface(typeface, global::Android.Graphics.TypefaceStyle.Bold);
            NoButton.SetTypeface(typeface, global::Android.Graphics.TypefaceStyle.Bold);

            // Handlers are attached only here, once per activity instance.
            YesButton.Click += new EventHandler(YesButton_Click);
            NoButton.Click += new EventHandler(NoButton_Click);

            SetTopBarBackground(TopBar);
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(SignUpActivity));
            // SingleTop keeps a second SignUpActivity from being launched if one is already on top
            // of the task.
            intent.SetFlags(ActivityFlags.SingleTop);
            // The outcome comes back in OnActivityResult under CreateAccountRequestCode.
            StartActivityForResult(intent, CreateAccountRequestCode);
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            // Canceled tells the caller the user declined without running sign-up.
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
