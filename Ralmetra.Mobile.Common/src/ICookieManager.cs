using System.Threading.Tasks;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// The platform's web cookies (store, sign-in pages); logout clears them.
    /// </summary>
    public interface ICookieManager
    {
        Task ClearAllCookies();
    }
}
