using System;

namespace Ralmetra.Reader.Sync.Exceptions
{
    /// <summary>
    /// Thrown by a sync step when the user cancelled the sync; the sync ends as Aborted.
    /// </summary>
    public class UserCancelledException : Exception
    {
        public UserCancelledException() : base("sync cancelled by user")
        {
        }
    }
}
