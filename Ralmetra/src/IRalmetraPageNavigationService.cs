/*
 * Extends Prism's navigation service with the current page, waits for popups to go (optionally
 * with a cancellation token), and stack clearing by view name.
 */
using System.Threading;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;

namespace Ralmetra
{
    public interface IRalmetraPageNavigationService : INavigationService
    {
        Page Current();
        Task WaitToRemoveAllPopups();
        Task WaitToRemoveAllPopups(CancellationToken token);
        Task ClearStackThroughItem(string viewName);
    }
}
