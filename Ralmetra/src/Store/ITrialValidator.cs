/*
 * Declares a single check of whether the user may start a trial.
 */
namespace Ralmetra.Store
{
    public interface ITrialValidator
    {
        bool IsUserEligibleForTrial();
    }
}
