using System;
using System.Globalization;
using System.Reactive.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Optional;
using Ralmetra.Browser;
using Ralmetra.Controls;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Store
{
    /// <summary>
    /// The store page, built in code over its view model: the offered package with its buy
    /// button, the link to the regulations, the store's error with a retry where it may be retried,
    /// progress while the packages load or a purchase or restore runs; the regulations show in a web
    /// view over the store. Back goes through the view model (the regulations close first).
    /// </summary>
    public class MainStoreView : ContentPage, IDisposable
    {
        private readonly IMainStoreViewModel _viewModel;
        private readonly IDisposable _evals;

        public MainStoreView(IMainStoreViewModel viewModel)
        {
            _viewModel = viewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            var store = nameof(IMainStoreViewModel.StoreViewModel) + ".";
            var browser = nameof(IMainStoreViewModel.BrowserViewModel) + ".";

            var back = new Controls.ImageButton { ImageSource = "icon_darkgrey_arrowleft", Command = viewModel.GoBackCommand };
            back.SetDynamicResource(StyleProperty, "ToolbarImageButton");
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetDynamicResource(StyleProperty, "ToolbarHeaderLabel");
            title.SetBinding(Label.TextProperty, nameof(IMainStoreViewModel.Title));

            var package = new Label();
            package.SetBinding(Label.TextProperty, store + nameof(IStoreViewModel.Package), converter: new PackageConverter(p => p.Map(x => $"{x.Title}\n{x.MainDescription}\n{x.SecondaryDescription}").ValueOr(string.Empty)));
            var rows = new Label();
            rows.SetBinding(Label.FormattedTextProperty, store + nameof(IStoreViewModel.Package), converter: new PackageConverter(DescriptionRows));
            var buy = new Button { Text = StringResources.Buy };
            buy.SetBinding(Button.CommandProperty, store + nameof(IStoreViewModel.BuyPackageCommand));
            buy.SetBinding(IsVisibleProperty, store + nameof(IStoreViewModel.Package), converter: new PackageConverter(p => p.HasValue));
            var regulations = new Button { Text = StringResources.Regulations };
            regulations.SetBinding(Button.CommandProperty, store + nameof(IStoreViewModel.OpenRegulationsCommand));
            var error = new Label();
            error.SetBinding(Label.TextProperty, store + nameof(IStoreViewModel.ErrorText));
            var retry = new Button { Text = StringResources.Retry };
            retry.SetBinding(Button.CommandProperty, store + nameof(IStoreViewModel.ReloadPackagesCommand));
            retry.SetBinding(IsVisibleProperty, store + nameof(IStoreViewModel.CanReload));
            var loading = new ActivityIndicator { IsRunning = true };
            loading.SetBinding(IsVisibleProperty, store + nameof(IStoreViewModel.IsLoadingPackages));
            var processing = new ActivityIndicator { IsRunning = true };
            processing.SetBinding(IsVisibleProperty, store + nameof(IStoreViewModel.ProcessingInProgress));

            RegulationsView = new CatalogueWebView();
            RegulationsView.SetBinding(WebView.SourceProperty, browser + nameof(IBrowserActionViewModel.Source));
            RegulationsView.SetBinding(CatalogueWebView.NavigatedCommandProperty, browser + nameof(IBrowserActionViewModel.NavigatedCommand));
            RegulationsView.SetBinding(CatalogueWebView.JavaScriptMessageReceivedCommandProperty, browser + nameof(IBrowserActionViewModel.JavaScriptMessageReceivedCommand));
            RegulationsView.SetBinding(IsVisibleProperty, nameof(IMainStoreViewModel.AreRegulationsShown));

            var content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
            content.Add(new HorizontalStackLayout { Children = { back, title } }, 0, 0);
            content.Add(new VerticalStackLayout { Padding = 20, Spacing = 12, Children = { loading, package, rows, buy, error, retry, regulations, processing } }, 0, 1);
            content.Add(RegulationsView, 0, 1);
            Content = content;
            BindingContext = viewModel;

            _evals = viewModel.BrowserViewModel.JavaScriptProxy.EvalStream.RunInUIObserveOnUI().Subscribe(RegulationsView.Eval);
        }

        public CatalogueWebView RegulationsView { get; }

        protected override bool OnBackButtonPressed()
        {
            _viewModel.GoBackCommand.Execute(null);
            return true;
        }

        public void Dispose()
        {
            _evals.Dispose();
            RegulationsView.DisposeHandler();
        }

        /// <summary>
        /// The package's description, a line for each row in the row's style.
        /// </summary>
        private static FormattedString DescriptionRows(Option<StorePackage> package)
        {
            var rows = new FormattedString();
            foreach (var row in package.Map(p => p.Description).ValueOr(Array.Empty<StorePackageRowInfo>()))
            {
                rows.Spans.Add(new Span
                {
                    Text = (rows.Spans.Count > 0 ? "\n" : string.Empty) + row.Text,
                    FontAttributes = row.Attribute switch { StorePackageTextAttribute.Bold => FontAttributes.Bold, StorePackageTextAttribute.Italic => FontAttributes.Italic, _ => FontAttributes.None },
                    TextDecorations = row.Attribute == StorePackageTextAttribute.Strike ? TextDecorations.Strikethrough : TextDecorations.None
                });
            }

            return rows;
        }

        /// <summary>
        /// What the page shows of the loaded package (none while the packages load or failed).
        /// </summary>
        private class PackageConverter : IValueConverter
        {
            private readonly Func<Option<StorePackage>, object> _convert;

            public PackageConverter(Func<Option<StorePackage>, object> convert) => _convert = convert;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                _convert(value is Option<StorePackage> package ? package : Option.None<StorePackage>());

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}
