/*
 * Sets ratings, marks items read or unread, records that the rating dialog was shown, and streams
 * the ids of books that reached the progress for rating.
 */
using System;

namespace Ralmetra.Mobile.Common.Sync
{
    public interface IBookRatingService
    {
        void SetUserRating(long itemId, int userRating);

        bool MarkItemAsRead(long itemId);

        void MarkItemAsUnread(long itemId);

        void SetUserRatingDialogWasShown(long itemId);

        IObservable<long> BookProgressToRateAchievedStream
        {
            get;
        }
    }
}
