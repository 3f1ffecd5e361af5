using System;
using Prism.Navigation;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;

namespace Ralmetra.Store
{
    /// <summary>
    /// Opens the store page (or the price list) from a screen. Each platform says whether its store
    /// view can be opened; when it cannot, a message is shown and nothing is opened.
    /// </summary>
    public abstract class StoreNavigationService : IStoreNavigationService
    {
        public const string SourceViewParameter = "SourceView";
        public const string RestoreModeParameter = "RestoreMode";

        protected StoreNavigationService(IAppNavigationService navigationService, IDialogService dialogService)
        {
            NavigationService = navigationService;
            DialogService = dialogService;
        }

        protected IAppNavigationService NavigationService { get; }

        protected IDialogService DialogService { get; }

        protected abstract bool CanOpenStoreView();

        public bool TryOpenStoreView(string fromViewType) => TryOpen(fromViewType, false);

        public bool TryOpenStoreViewInRestoreMode(string fromViewType) => TryOpen(fromViewType, true);

        public virtual void OpenPriceList(string fromViewType)
        {
            NavigationService.NavigateTo(Constants.Views.PriceListView,
                new NavigationParameters { { SourceViewParameter, fromViewType } }).Subscribe();
        }

        private bool TryOpen(string fromViewType, bool restoreMode)
        {
            if (!CanOpenStoreView())
            {
                DialogService.ShowMessage(MessageDialogModel.Information(StringResources.AppStore_GeneralError, StringResources.Ok)).Subscribe();
                return false;
            }

            NavigationService.NavigateTo(Constants.Views.MainStoreView, new NavigationParameters
            {
                { SourceViewParameter, fromViewType },
                { RestoreModeParameter, restoreMode }
            }).Subscribe();
            return true;
        }
    }
}
