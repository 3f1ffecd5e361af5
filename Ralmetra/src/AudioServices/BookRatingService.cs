using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// Read state and rating of the engine's versions by id (a synchrobook's other half follows,
    /// as VersionInfo does it); the controller's notice that a book has been read far enough to be
    /// rated reaches the stream's subscribers.
    /// </summary>
    public class BookRatingService : IBookRatingService, IBookRatingController
    {
        private readonly Subject<long> _progressToRateAchieved = new Subject<long>();

        public IObservable<long> BookProgressToRateAchievedStream => _progressToRateAchieved.AsObservable();

        public void NotifyProgressToRateAchieved(long id)
        {
            _progressToRateAchieved.OnNext(id);
        }

        public void SetUserRating(long itemId, int userRating)
        {
            VersionInfo.getById(itemId)?.SetUserRating(userRating);
        }

        /// <summary>
        /// Marks the item read; true when there is no rating to ask for: the user has rated it,
        /// or the rating dialog was shown for it before (false asks the caller to offer it).
        /// </summary>
        public bool MarkItemAsRead(long itemId)
        {
            var version = VersionInfo.getById(itemId);
            if (version == null)
            {
                return true;
            }
            version.MarkAsRead();
            return version.UserRating.HasValue || version.RatingDialogShown;
        }

        public void MarkItemAsUnread(long itemId)
        {
            VersionInfo.getById(itemId)?.MarkAsUnread();
        }

        public void SetUserRatingDialogWasShown(long itemId)
        {
            var version = VersionInfo.getById(itemId);
            if (version == null)
            {
                return;
            }
            version.RatingDialogShown = true;
            version.save();
        }
    }
}
