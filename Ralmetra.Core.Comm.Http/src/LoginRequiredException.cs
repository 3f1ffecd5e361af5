using System;

namespace Ralmetra.Core.Comm.Client.Http
{
    /// <summary>
    /// The call needs a signed-in (activated) user and none was given.
    /// </summary>
    public class LoginRequiredException : Exception
    {
        public LoginRequiredException() : base("login required")
        {
        }
    }
}
