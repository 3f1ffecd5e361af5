/*
 * Outcomes of an app-rating prompt; NoResult is a separate value from an explicit Cancel.
 */
namespace Ralmetra.Dialogs.Results
{
    public enum RateAppResult
    {
        Rate,
        SendFeedback,
        Cancel,
        NoResult,
    }
}
