/*
 * Android StoreNavigationService that always allows the store view. For Google Play builds,
 * OpenPriceList opens that view directly instead of falling back to the base behavior.
 */
using System;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Prism.Navigation;
using Xamarin.Forms;
using Ralmetra.Store;

namespace Ralmetra.Droid.Native.Store
{
    public class DroidStoreNavigationService : StoreNavigationService
    {
        public DroidStoreNavigationService(Ralmetra.Navigation.IAppNavigationService navigationService, IDialogService dialogService) : base(
            navigationService, dialogService)
        {
        }

        protected override bool CanOpenStoreView()
        {
            return true;
        }

        public override void OpenPriceList(string fromViewType)
        {
            // The exception message is the parameter name itself.
            if (string.IsNullOrWhiteSpace(fromViewType))
                throw new ArgumentException(nameof(fromViewType));

            // The platform info is resolved from the container on every call rather than injected.
            IPlatformInfo info = IoCContainer.Instance.Resolve<IPlatformInfo>();
            if (info.IsGooglePlayDistribution)
            {
                TryOpenStoreView(fromViewType);
                return;
            }

            base.OpenPriceList(fromViewType);
        }
    }
}
