/*
 * Builds the Android dialog views behind the shared dialog interfaces. Most methods inflate a
 * layout against BaseActivity.CurrentActivity, look up text views by resource id, fill them with
 * localized strings (some run through FormatHelper.GetFormattedHtml), hide unused rows with
 * ViewStates.Gone and return the view. Dialogs that report a result are handed to dedicated view
 * classes, or get their result from a list adapter's ResultStream. The welcome sequence picks its
 * content from the stored app version, the configured country and the UI language. The
 * constructor's context is used only to read a dimension; every dialog is created against the
 * current activity.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Activities;
using Ralmetra.Dialogs;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Services;

namespace Ralmetra.AudioServices
{
    public class AndroidDialogViewProvider : IAndroidDialogViewProvider
    {
        /// <summary>
        /// Read only in the welcome builder, to get a pixel text size; never used as the parent of
        /// a dialog.
        /// </summary>
        private readonly global::Android.Content.Context _context;

        public AndroidDialogViewProvider(global::Android.Content.Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Expression-bodied, so every read inflates a new layout and returns a new view instance.
        /// </summary>
        public IDialogView UpdateToLectorDialogView => LoadUpdateToLectorDialogView();

        /// <summary>
        /// Rebuilt on every read. It returns null when there is no current activity or application,
        /// and an empty sequence when no branch of the builder matches.
        /// </summary>
        public IEnumerable<IDialogView> WelcomeDialogForCurrentAppVersion => BuildDialogWelcomeView();

        /// <summary>
        /// Each flag controls one row. A true flag fills its text view with HTML-formatted text,
        /// and a false flag sets it to Gone so the layout collapses around it. The general
        /// description is always set. For example, (true, false, true) shows the storage and
        /// location rows and hides the phone-state row.
        /// </summary>
        public IDialogView PermissionsDialogView(bool includeStoragePermission, bool includePhoneStatePermission, bool includeLocationPermission)
        {
            var dialog = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_NewPermissionsInRalmetra);
            var dialogDescTextView = dialog.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.DialogDescriptionTextView);
            var writeExternalStorageTextView = dialog.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WriteExternalStorageTextView);
            var readPhoneStateTextView = dialog.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.ReadPhoneStateTextView);
            var accessCoarseLocationTextView = dialog.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.AccessCoarseLocationTextView);

            dialogDescTextView.Text = StringResources.AndroidSplashPermissionsGeneralDesc;

            if (includeStoragePermission)
                writeExternalStorageTextView.TextFormatted = FormatHelper.GetFormattedHtml(
                    StringResources.AndroidSplashPermissionsWriteExternalStorageDesc);
            else
                writeExternalStorageTextView.Visibility = global::Android.Views.ViewStates.Gone;

            if (includePhoneStatePermission)
                readPhoneStateTextView.TextFormatted = FormatHelper.GetFormattedHtml(
                    StringResources.AndroidSplashPermissionsReadPhoneStorageDesc);
            else
                readPhoneStateTextView.Visibility = global::Android.Views.ViewStates.Gone;

            if (includeLocationPermission)
                accessCoarseLocationTextView.TextFormatted = FormatHelper.GetFormattedHtml(
                    StringResources.AndroidSplashPermissionsAccessCoarseLocationDesc);
            else
                accessCoarseLocationTextView.Visibility = global::Android.Views.ViewStates.Gone;

            return dialog;
        }

        public IDialogView AudiobooksHowToDialogView()
        {
            var dialogView = new AndroidDialogView(BaseActivity.CurrentActivity,
                Resource.Layout.Dialog_AudiobooksHowTo);
            // Only the first line is HTML-formatted; the second is assigned as plain text.
            dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.AudiobooksHowToLine1TextView).TextFormatted = FormatHelper.GetFormattedHtml(StringResources.DialogHowToAudiobook_Line1);
            dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.AudiobooksHowToLine2TextView).Text = StringResources.DialogHowToAudiobook_Line2;

            return dialogView;
        }

        /// <summary>
        /// The items are copied with ToList, so the adapter keeps a fixed snapshot. The dialog is
        /// given the adapter's ResultStream, so whatever the adapter pushes there becomes this
        /// dialog's result.
        /// </summary>
        public IDialogViewWithResult<PositionChooseDialogResult> PositionChooseDialogView(string title, IEnumerable<PositionChooseDialogItem> items)
        {
            var adapter = new PositionAdapter(BaseActivity.CurrentActivity.Context, items.ToList());

            var asyncDialog = new SimpleDialogViewWithResult<PositionChooseDialogResult>(BaseActivity.CurrentActivity,
                Resource.Layout.Dialog_PositionChoose, adapter.ResultStream);

            var titleTextView = asyncDialog.NativeView.FindViewById<CustomTextView>(Resource.Id.PositionChooseTitle);
            var itemsListView = asyncDialog.NativeView.FindViewById<global::Android.Widget.ListView>(Resource.Id.PositionChooseList);
            titleTextView.Text = title;
            // The adapter is attached after the dialog is built, because the list view only exists
            // inside the dialog's inflated NativeView.
            itemsListView.Adapter = adapter;

            return asyncDialog;
        }

        public IDialogViewWithResult<ButtonsDescriptionsDialogResult> ButtonsDescriptionDialogView(
            IEnumerable<ButtonOptionItem> items, string checkboxText = null)
        {
            // checkboxText defaults to null and is passed through unchanged; its handling belongs
            // to ButtonDescriptionDialogView.
            return new ButtonDescriptionDialogView(BaseActivity.CurrentActivity, items, checkboxText);
        }

        public IDialogViewWithResult<TutorialDialogResult> CollectionsTutorialDialogView()
        {
            // Each label uses the literal total 4, so adding or removing a page means editing
            // every Page string as well.
            var pages = new List<CollectionTutorialPage>
            {
                new CollectionTutorialPage
                {
                    Title = StringResources.TutorialCreatingCollectionsTitle, 
                    Message = StringResources.TutorialCreatingCollectionsPage1Message,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 1, 4),
                    ImageResourceId = Resource.Drawable.collection_tutorial1
                },new CollectionTutorialPage
                {
                    Title = StringResources.TutorialCreatingCollectionsTitle, 
                    Message = StringResources.TutorialCreatingCollectionsPage2Message,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 2, 4),
                    ImageResourceId = Resource.Drawable.collection_tutorial2
                },new CollectionTutorialPage
                { 
                    Title = StringResources.TutorialCreatingCollectionsTitle, 
                    Message = StringResources.TutorialCreatingCollectionsPage3Message,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 3, 4),
                    ImageResourceId = Resource.Drawable.collection_tutorial3
                },new CollectionTutorialPage
                {
                    Title = StringResources.TutorialCreatingCollectionsTitle, 
                    Message = StringResources.TutorialCreatingCollectionsPage4Message,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 4, 4),
                    ImageResourceId = Resource.Drawable.collection_tutorial4
                },
            };

            return new CollectionTutorialDialogView(BaseActivity.CurrentActivity, pages);
        }

        public IDialogViewWithResult<UserRatingDialogResult> UserRatingDialogView(string imageUrl, int previousUserRating)
        {
            return new UserRatingDialogView(BaseActivity.CurrentActivity, imageUrl, previousUserRating);
        }

        public IDialogViewWithResult<TutorialDialogResult> UserRatingTutorialDialogView()
        {
            // stepsCount is the total shown in each "page of" label, so it must equal the number
            // of entries in steps.
            int stepsCount = 3;

            var steps = new List<CollectionTutorialPage>
            {
                new CollectionTutorialPage
                {
                    Title = StringResources.TutorialUserRatingTitle,
                    Message = StringResources.TutorialUserRatingStep1,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 1, stepsCount),
                    ImageResourceId = Resource.Drawable.user_rating_step1
                },new CollectionTutorialPage
                {
                    Title = StringResources.TutorialUserRatingTitle,
                    Message = StringResources.TutorialUserRatingStep2,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 2, stepsCount),
                    ImageResourceId = Resource.Drawable.user_rating_step2
                },new CollectionTutorialPage
                {
                    Title = StringResources.TutorialUserRatingTitle,
                    Message = StringResources.TutorialUserRatingStep3,
                    Page = string.Format(StringResources.PageNoOfTotalPagesFmt, 3, stepsCount),
                    ImageResourceId = Resource.Drawable.user_rating_step3
                }
            };

            // Reuses the collections tutorial view and page type, with the rating strings and
            // images.
            return new CollectionTutorialDialogView(BaseActivity.CurrentActivity, steps);
        }

        private IDialogView LoadUpdateToLectorDialogView()
        {
            var dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_UpdateToLectorLater);
            dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.DialogUpdateToLectorDescriptionTextView).Text = StringResources.UpdateToLectorLater_DialogContent;
            return dialogView;
        }

        /// <summary>
        /// Returns null when no application is reachable. Below the version threshold, a single
        /// generic three-line welcome is returned. Otherwise the country and language decide:
        /// Poland with Polish gives two dialogs, Germany with German or any English UI gives one,
        /// and every other combination gives an empty list.
        /// </summary>
        private IEnumerable<IDialogView> BuildDialogWelcomeView()
        {
            var application = BaseActivity.CurrentActivity?.RalmetraApplication;
            if (application == null)
                return null;

            var list = new List<IDialogView>();
            // A scratch variable reassigned per dialog; each list entry keeps its own instance.
            AndroidDialogView dialogView = null;

            // Settings.CurrentVersion is compared against a fixed threshold; stored versions below
            // it get the older welcome content.
            if (application.Settings.CurrentVersion < 2005511)
            {
                dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_WelcomeRalmetra);
                dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line1TextView).Text =
                    StringResources.DialogWelcome_Line1;
                dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line2TextView).Text =
                    StringResources.DialogWelcome_Line2;
                dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line3TextView).Text =
                    StringResources.DialogWelcome_Line3;

                list.Add(dialogView);
            }
            else
            {
                // The country comes from the configured ISO code, and the language check goes
                // through ILocalize resolved from the IoC container.
                var country = CountryConvert.FromISOCode(Config.Instance.Country);
                var loc = IoCContainer.Instance.Resolve<Ralmetra.Mobile.Localization.ILocalize>();
                if (country == Country.Poland && loc.IsPolishLanguage())
                {
                    dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_WelcomeRalmetra);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line1TextView).Text =
                        StringResources.Dialog_Welcome_2005600_1;
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line2TextView).TextFormatted =
                        FormatHelper.GetFormattedHtml(StringResources.Dialog_Welcome_2005600_2);
                    // The third line is hidden because the Poland sequence carries its remaining
                    // text on a second page.
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line3TextView).Visibility =
                        global::Android.Views.ViewStates.Gone;
                    list.Add(dialogView);

                    // Second page of the Poland sequence, built on its own layout with five lines,
                    // three of them HTML-formatted.
                    dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_WelcomeRalmetraPoland);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WelcomePolandLine1TextView).Text =
                        StringResources.Dialog_Welcome_2005600_3;
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WelcomePolandLine2TextView).TextFormatted =
                        FormatHelper.GetFormattedHtml(StringResources.Dialog_Welcome_2005600_4);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WelcomePolandLine3TextView).TextFormatted =
                        FormatHelper.GetFormattedHtml(StringResources.Dialog_Welcome_2005600_5);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WelcomePolandLine4TextView).TextFormatted =
                        FormatHelper.GetFormattedHtml(StringResources.Dialog_Welcome_2005600_6);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.WelcomePolandLine5TextView).Text =
                        StringResources.Dialog_Welcome_2005600_7;
                    list.Add(dialogView);
                }
                else if (country == Country.Germany && loc.IsGermanLanguage())
                {
                    dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_WelcomeRalmetra);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line1TextView).Text =
                        StringResources.Dialog_Welcome_2005600_1;
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line2TextView).Text =
                        StringResources.Dialog_Welcome_2005600_2;
                    var tv = dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line3TextView);
                    tv.Text = StringResources.Dialog_Welcome_2005600_3;
                    // GetDimensionPixelSize already returns pixels, so the unit must be Px; the
                    // default unit would scale the value a second time.
                    tv.SetTextSize(global::Android.Util.ComplexUnitType.Px,
                        _context.Resources.GetDimensionPixelSize(Resource.Dimension.dialog_textsize_onlybutton));

                    list.Add(dialogView);
                }
                else if (loc.IsEnglishLanguage())
                {
                    dialogView = new AndroidDialogView(BaseActivity.CurrentActivity, Resource.Layout.Dialog_WelcomeRalmetra);
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line1TextView).Text =
                        StringResources.Dialog_Welcome_2005600_1;
                    dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line2TextView).Text =
                        StringResources.Dialog_Welcome_2005600_2;
                    var tv = dialogView.NativeView.FindViewById<global::Android.Widget.TextView>(Resource.Id.Line3TextView);
                    tv.Text = StringResources.Dialog_Welcome_2005600_3;
                    tv.SetTextSize(global::Android.Util.ComplexUnitType.Px,
                        _context.Resources.GetDimensionPixelSize(Resource.Dimension.dialog_textsize_onlybutton));

                    list.Add(dialogView);
                }
            }

            // May be empty when the version is at or above the threshold and no country or
            // language branch matched.
            return list;
        }
    }
}
