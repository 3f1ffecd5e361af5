/*
 * Declares access to the current unlimited info: read, reset, apply a server response, remove all
 * data, or set the referral URL.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Unlimited
{
    public interface IUnlimitedInfoRepository : IRealmRepository
    {
        IUnlimitedInfo GetCurrent();

        void Reset();
        void Update(AbstractUnlimitedResponse update);
        void RemoveAllData();

        /// <summary>
        /// A missing referral URL is passed as an empty Option rather than null.
        /// </summary>
        void UpdateReferralUrl(Option<string> userReferralUrl);
    }
}
