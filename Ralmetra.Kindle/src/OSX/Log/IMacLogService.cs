/*
 * Declares the macOS log service contract, which adds initialization with the app delegate.
 */
using Ralmetra.Kindle.Utils.Client.Log;
using Xwt;

namespace Ralmetra.Kindle.OSX.Log
{
    public interface IMacLogService : ILogService
    {
        void Init(AppDelegate appDelegate);
    }
}
