using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Mobile.Common.Extensions
{
    /// <summary>
    /// Debug lines of the mobile parts, written through the client log at debug level under the
    /// caller's tag.
    /// </summary>
    public static class Log
    {
        public static void DebugInfo(this object obj, string message)
        {
            obj.LogDebug(message);
        }
    }
}
