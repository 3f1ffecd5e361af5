using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Epub;
using Ralmetra.Viewer.Menu;
using Ralmetra.Viewer.Search;
using Ralmetra.Viewer.Toc;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The reader's page, bound to an IViewerViewModel: the book's text in a web view that runs the
    /// view model's scripts and reports its size, the touches on it and its script's messages back, a loading indicator, the bottom bar
    /// (the position in the book and what is left of the chapter; the bar of a search result gone
    /// to), a sample's download progress and its retry (while the view model has a sample), and the reader's menu while it is open (the top menu with its search and the places it
    /// found; the book position slider); the popup over the text selected; the contents panel over
    /// the page while it is open.
    /// </summary>
    public class ViewerView : ContentPage, IViewerOnBoardingTarget, IDisposable
    {
        private readonly ViewerWebView _webView;
        private readonly Label _bookPositionLabel;
        private readonly Label _chapterLeftLabel;
        private readonly ViewerTopMenuView _topMenu;
        private readonly ViewerTocView _toc;
        private readonly CompositeDisposable _viewModelSubscriptions = new CompositeDisposable();

        /// <summary>How long the reader shows before its onboarding hint may appear.</summary>
        private static readonly TimeSpan OnBoardingDelay = TimeSpan.FromSeconds(2);

        public ViewerView()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            _webView = new ViewerWebView { Source = new HtmlWebViewSource { Html = string.Empty } };
            _webView.TouchStarted += (_, point) => ViewModel.MatchSome(viewModel => viewModel.TouchStart(point.X, point.Y));
            _webView.TouchMoved += (_, point) => ViewModel.MatchSome(viewModel => viewModel.TouchMove(point.X, point.Y));
            _webView.TouchFinished += (_, point) => ViewModel.MatchSome(viewModel => viewModel.TouchEnd(point.X, point.Y));
            _webView.SetBinding(ViewerWebView.TouchMoveEnabledProperty, new Binding(nameof(IViewerViewModel.EnableTouchMove)));
            _webView.JavaScriptMessageReceivedCommand = new Command<string>(message => ViewModel.MatchSome(viewModel => viewModel.ProcessJavaScriptMessage(message)));
            _webView.SizeChanged += (_, _) => SetPageSize();

            var loading = new ActivityIndicator();
            loading.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IViewerViewModel.IsLoading)));
            loading.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerViewModel.IsLoading)));

            _topMenu = new ViewerTopMenuView();
            _topMenu.SetBinding(BindingContextProperty, new Binding(nameof(IViewerViewModel.Menu)));
            var searchList = new ViewerSearchView();
            searchList.SetBinding(BindingContextProperty, new Binding(nameof(IViewerViewModel.Menu)));
            var topMenu = new VerticalStackLayout { _topMenu, searchList };
            topMenu.VerticalOptions = LayoutOptions.Start;
            topMenu.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerViewModel.IsViewerMenuVisible)));

            var position = new Slider { Minimum = 0, Maximum = 100 };
            position.SetBinding(Slider.ValueProperty, new Binding(nameof(IViewerViewModel.BookPositionInPercent), BindingMode.TwoWay));
            _bookPositionLabel = new Label();
            _bookPositionLabel.SetBinding(Label.TextProperty, new Binding(nameof(IViewerViewModel.BookPositionText)));
            _chapterLeftLabel = new Label();
            _chapterLeftLabel.SetBinding(Label.TextProperty, new Binding(nameof(IViewerViewModel.ChapterLeftText)));
            position.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerViewModel.IsViewerMenuVisible)));
            var searchResultsBar = new ViewerSearchResultsView();
            searchResultsBar.SetBinding(BindingContextProperty, new Binding(nameof(IViewerViewModel.SearchResults)));
            searchResultsBar.SetBinding(IsVisibleProperty, new Binding($"{nameof(BindingContext)}.{nameof(IViewerViewModel.IsSearchResultLayoutVisible)}", source: this));
            searchResultsBar.BindingContextChanged += (_, _) =>
            {
                if (searchResultsBar.BindingContext != null)
                {
                    searchResultsBar.OnAppearing();
                }
            };
            var bottomMenu = new VerticalStackLayout { searchResultsBar, position, new HorizontalStackLayout { _bookPositionLabel, _chapterLeftLabel } };
            bottomMenu.VerticalOptions = LayoutOptions.End;

            var selectionMenu = new ViewerSelectionMenuView { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            selectionMenu.SetBinding(BindingContextProperty, new Binding(nameof(IViewerViewModel.SelectionMenu)));
            selectionMenu.SetBinding(View.MarginProperty, new Binding(nameof(IViewerSelectionMenuViewModel.Margin)));
            selectionMenu.SetBinding(IsVisibleProperty, new Binding($"{nameof(BindingContext)}.{nameof(IViewerViewModel.HasSelection)}", source: this));
            selectionMenu.BindingContextChanged += (_, _) =>
            {
                selectionMenu.OnDisappearing();
                if (selectionMenu.BindingContext != null)
                {
                    selectionMenu.OnAppearing();
                }
            };

            _toc = new ViewerTocView();
            _toc.SetBinding(BindingContextProperty, new Binding(nameof(ViewerViewModel.Toc), converter: new OptionToAnyValueConverter<ViewerTocViewModel>()));
            _toc.SetBinding(IsVisibleProperty, new Binding($"{nameof(BindingContext)}.{nameof(IViewerViewModel.IsTocVisible)}", source: this));
            _toc.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == IsVisibleProperty.PropertyName)
                {
                    OnTocVisibilityChanged();
                }
            };

            var sample = new ViewerSampleView();
            sample.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerViewModel.SampleModel), converter: new NullToBoolConverter()));

            Content = new Grid { _webView, loading, sample, topMenu, bottomMenu, selectionMenu, _toc };
        }

        private Option<IViewerViewModel> ViewModel => (BindingContext as IViewerViewModel).SomeNotNull();

        /// <summary>
        /// The onboarding hints of this page, from the first view model bound on.
        /// </summary>
        public Option<IViewerOnBoardingService> ViewerOnBoardingService { get; private set; }

        /// <summary>
        /// This page has no switch to audio.
        /// </summary>
        public Option<ISwitchToAudioView> SwitchToAudioView => Option.None<ISwitchToAudioView>();

        public Option<IViewWrapper> BookPositionView => Option.Some<IViewWrapper>(new ShownView(_bookPositionLabel));

        public Option<IViewWrapper> ChapterLeftView => Option.Some<IViewWrapper>(new ShownView(_chapterLeftLabel));

        public Option<IViewWrapper> SettingsView => Option.Some<IViewWrapper>(new ShownView(_topMenu.SettingsView));

        /// <summary>
        /// A new view model gets the page's scripts and size; the one before is let go. The first
        /// one bound starts the onboarding.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _viewModelSubscriptions.Clear();
            ViewModel.MatchSome(viewModel =>
            {
                _viewModelSubscriptions.Add(viewModel.JavaScriptProxy.EvalStream
                    .ObserveOnUI()
                    .Subscribe(script => _webView.Eval(script)));
                if (!ViewerOnBoardingService.HasValue)
                {
                    ViewerOnBoardingService = Option.Some<IViewerOnBoardingService>(
                        new ViewerOnBoardingService(IoCContainer.Instance, this, OnBoardingDelay));
                }
                SetPageSize();
            });
        }

        private void SetPageSize()
        {
            if (_webView.Width <= 0 || _webView.Height <= 0)
            {
                return;
            }

            ViewModel.MatchSome(viewModel => viewModel.SetPageSize((int)_webView.Width, (int)_webView.Height));
        }

        /// <summary>
        /// The contents panel shown lets its lists go to an entry again; hidden, it goes back to
        /// its first tab.
        /// </summary>
        private void OnTocVisibilityChanged()
        {
            if (_toc.IsVisible)
            {
                (_toc.BindingContext as IViewerTocViewModel)?.OnShow();
            }
            else
            {
                ViewModel.MatchSome(viewModel => viewModel.OnHideTocFinishedCommand.Execute(null));
            }
        }

        public void Dispose()
        {
            BindingContext = null;
            _toc.Dispose();
            _viewModelSubscriptions.Dispose();
            ViewerOnBoardingService.MatchSome(service => service.Dispose());
        }

        /// <summary>
        /// A view of this page as the onboarding sees it: on screen while it and every view
        /// holding it are visible.
        /// </summary>
        private sealed class ShownView : IViewWrapper
        {
            private readonly VisualElement _view;

            public ShownView(VisualElement view) => _view = view;

            public View View => _view as View;

            public bool IsVisible
            {
                get
                {
                    for (Element element = _view; element != null; element = element.Parent)
                    {
                        if (element is VisualElement visual && !visual.IsVisible)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }
    }
}
