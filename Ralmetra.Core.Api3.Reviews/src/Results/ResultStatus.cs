/*
 * Outcome codes for review calls. Success is zero, so it is the default value.
 */
namespace Ralmetra.Core.Api3.Reviews.Results
{
    public enum ResultStatus
    {
        Success,
        Error,
        NotFound,
        InternalError,
        ServerMaintenance
    }
}
