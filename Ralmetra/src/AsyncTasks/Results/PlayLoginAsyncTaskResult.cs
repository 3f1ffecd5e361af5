/*
 * Holds the outcome of the SMS login task: whether it logged in, an optional message, and a
 * protocol error code when the failure had one.
 */
using Android.OS;

namespace Ralmetra.AsyncTasks.Results
{
    public class PlayLoginAsyncTaskResult : Java.Lang.Object
    {
        public readonly bool LoggedIn;
        public readonly string Error;
        public readonly int? ErrorCode;

        public PlayLoginAsyncTaskResult(bool loggedIn, string error, int? errorCode = null)
        {
            LoggedIn = loggedIn;
            Error = error;
            ErrorCode = errorCode;
        }
    }
}
