/*
 * Declares store navigation; both Try methods return a bool for whether the store view opened.
 */
namespace Ralmetra.Store
{
    public interface IStoreNavigationService
    {
        bool TryOpenStoreView(string fromViewType);
        bool TryOpenStoreViewInRestoreMode(string fromViewType);
        void OpenPriceList(string fromViewType);
    }
}
