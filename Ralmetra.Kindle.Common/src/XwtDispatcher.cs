/*
 * Runs actions together with their state on the Xwt UI thread through Application.Invoke.
 */
using Ralmetra.Kindle.UsbCommon;
using Xwt;

namespace Ralmetra.Kindle.Common
{
    public class XwtDispatcher : IUIDispatcher
    {
        void IUIDispatcher.RunOnUIThread(System.Action<object> action, object state)
        {
            Application.Invoke(() => action(state));
        }
    }
}
