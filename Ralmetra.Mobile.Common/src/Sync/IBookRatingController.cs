/*
 * Receives notice that a book's progress has reached the point for rating.
 */
namespace Ralmetra.Mobile.Common.Sync
{
    public interface IBookRatingController
    {
        void NotifyProgressToRateAchieved(long id);
    }
}
