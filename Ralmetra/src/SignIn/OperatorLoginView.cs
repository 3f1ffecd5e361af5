using Microsoft.Maui.Controls;
using Ralmetra.Catalogue;
using Ralmetra.Controls;

namespace Ralmetra.SignIn
{
    /// <summary>
    /// The operator's sign-in page in the web view: its loading and failure told to the view model,
    /// and the progress shown while a page loads or the account is activated.
    /// </summary>
    public class OperatorLoginView : CatalogueWebPage
    {
        public OperatorLoginView(IOperatorLoginViewModel viewModel)
            : base(viewModel, viewModel.JavaScriptProxy, viewModel.GoBackCommand, nameof(IOperatorLoginViewModel.UrlSource),
                nameof(IOperatorLoginViewModel.WebNavigatedCommand))
        {
            WebView.SetBinding(CatalogueWebView.IsLoadingProperty, nameof(IOperatorLoginViewModel.IsWebViewLoading), BindingMode.OneWayToSource);
            WebView.SetBinding(CatalogueWebView.IsFatalErrorProperty, nameof(IOperatorLoginViewModel.IsWebViewFatalError), BindingMode.OneWayToSource);
            Progress.SetBinding(IsVisibleProperty, nameof(IOperatorLoginViewModel.InProgress));
        }
    }
}
