/*
 * Extends the shared cookie manager contract with an Android-only flush operation.
 */
using Ralmetra.Mobile.Common;

namespace Ralmetra.Droid.Common
{
    public interface IDroidCookieManager : ICookieManager
    {
        void FlushCookies();
    }
}
