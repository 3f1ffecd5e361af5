using System;

namespace Ralmetra.Mobile.Common.Exceptions
{
    /// <summary>
    /// An uncaught script error of a partner's page shown in one of the app's web views, reported
    /// with the page's message and place.
    /// </summary>
    public class TalvoZoScriptException : Exception
    {
        public TalvoZoScriptException(string message) : base(message)
        {
        }
    }
}
