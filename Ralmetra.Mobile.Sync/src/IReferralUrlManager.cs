/*
 * Declares a sync call and the processing of an optional referral URL.
 */
using Optional;

namespace Ralmetra.Mobile.Sync;

public interface IReferralUrlManager
{
    void Sync();
    void ProcessReferralUrl(Option<string> referralUrl);
}
