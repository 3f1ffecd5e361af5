namespace Ralmetra.Mobile.Common.Dialogs
{
    public class UserRatingDialogResult
    {
        public UserRatingDialogResult(bool cancelled, int userRating)
        {
            Cancelled = cancelled;
            UserRating = userRating;
        }

        public bool Cancelled { get; }

        public int UserRating { get; }
    }
}
