using Microsoft.Maui.Controls;
using Ralmetra.Catalogue;
using Ralmetra.Controls;

namespace Ralmetra.PriceList
{
    /// <summary>
    /// The price list page: the catalogue's price list in the web view, its loading and failure
    /// told to the view model, and the progress shown while a page loads or a purchase is activated.
    /// </summary>
    public class PriceListView : CatalogueWebPage
    {
        public PriceListView(IPriceListViewModel viewModel)
            : base(viewModel, viewModel.JavaScriptProxy, viewModel.GoBackCommand, nameof(IPriceListViewModel.UrlSource),
                nameof(IPriceListViewModel.WebNavigatedCommand))
        {
            WebView.SetBinding(CatalogueWebView.NavigatingCommandProperty, nameof(IPriceListViewModel.WebNavigatingCommand));
            WebView.SetBinding(CatalogueWebView.IsLoadingProperty, nameof(IPriceListViewModel.IsWebViewLoading), BindingMode.OneWayToSource);
            WebView.SetBinding(CatalogueWebView.IsFatalErrorProperty, nameof(IPriceListViewModel.IsWebViewFatalError), BindingMode.OneWayToSource);
            Progress.SetBinding(IsVisibleProperty, nameof(IPriceListViewModel.InProgress));
        }
    }
}
