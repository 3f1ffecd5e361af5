using Android.Widget;
using Bumptech.Glide;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Dialogs
{
    /// <summary>
    /// Rates an item: its cover from the image address over stars set to the earlier rating; Rate gives the
    /// stars chosen, cancelling gives Cancelled with the earlier rating.
    /// </summary>
    public class UserRatingDialogView : CustomDialogView<UserRatingDialogResult>
    {
        private readonly int _previousUserRating;

        public UserRatingDialogView(IBaseActivity baseActivity, string imageUrl, int previousUserRating)
            : base(baseActivity, Resource.Layout.Layout_UserRatingDialogFragment)
        {
            _previousUserRating = previousUserRating;
            Glide.With(baseActivity.Context).Load(imageUrl).Into(NativeView.FindViewById<ImageView>(Resource.Id.RatedItemImage));
            NativeView.FindViewById<TextView>(Resource.Id.UserRatingText).Text = StringResources.OptionsEditRating;

            var ratingBar = NativeView.FindViewById<global::Android.Widget.RatingBar>(Resource.Id.RatingBar);
            ratingBar.NumStars = 5;
            ratingBar.StepSize = 1;
            ratingBar.Rating = previousUserRating;

            var rateButton = NativeView.FindViewById<global::Android.Widget.Button>(Resource.Id.RateButton);
            rateButton.Text = StringResources.RateNow;
            rateButton.Click += (sender, e) => NotifyResult(new UserRatingDialogResult(false, (int)ratingBar.Rating));
        }

        public override void Cancel() => NotifyResult(new UserRatingDialogResult(true, _previousUserRating));
    }
}
