using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;

namespace Ralmetra.Browser
{
    /// <summary>
    /// The in-app browser page (a page over the app, or the menu's subscription page): the view
    /// model's page in the web view, not touchable while the app's proxy goes into it; back closes
    /// the browser.
    /// </summary>
    public class BrowserView : CatalogueWebPage
    {
        public BrowserView(IBrowserActionViewModel viewModel)
            : base(viewModel, viewModel.JavaScriptProxy, viewModel.CloseViewCommand, nameof(IBrowserActionViewModel.Source),
                nameof(IBrowserActionViewModel.NavigatedCommand))
        {
            WebView.SetBinding(CatalogueWebView.IsTouchEnabledProperty, nameof(IBrowserActionViewModel.IsInjectingAppProxy),
                converter: new InvertedBooleanValueConverter());
            Progress.SetBinding(IsVisibleProperty, nameof(IBrowserActionViewModel.IsInjectingAppProxy));
        }
    }
}
