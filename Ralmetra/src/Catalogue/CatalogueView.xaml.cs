/*
 * Shows catalogue content in a WebView whose opacity follows the bound ICatalogueViewModel. When
 * the binding context is set, it pipes the view model's JavaScript stream into WebView.Eval and
 * watches IsInjectingAppProxy and ShowContent to re-run the opacity logic. Back presses go to the
 * view model, and a snapshot animation runs first when it can go back.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Extensions;
using Ralmetra.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Theme;
using Microsoft.Maui.Graphics;
using Optional.Linq;

namespace Ralmetra.Catalogue
{
    public partial class CatalogueView : IBackNavigationAware, IDisposable
    {
        /// <summary>
        /// Dimmed opacity used while IsInjectingAppProxy is true and ShowContent is true.
        /// </summary>
        private const double InjectingAppProxyOpacity = 0.2;
        
        private readonly Mobile.Common.IPlatformInfo _platformInfo;
        /// <summary>
        /// Subscriptions to the bound view model; cleared when BindingContext is no longer an
        /// ICatalogueViewModel.
        /// </summary>
        private readonly CompositeDisposable _viewModelSubscriptions = new();

        public CatalogueView(CatalogueViewModel viewModel)
        {
            this.Benchmark("ctor()", InitializeComponent);
            // Assigning BindingContext triggers OnBindingContextChanged, which creates the
            // subscriptions.
            BindingContext = viewModel;
            _platformInfo = IoCContainer.Instance.Resolve<Mobile.Common.IPlatformInfo>();
        }

        private Optional.Option<ICatalogueViewModel> ViewModel => Optional.OptionExtensions.SomeNotNull(BindingContext as ICatalogueViewModel);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ViewModel.Match(vm =>
            {
                vm.JavaScriptProxy.EvalStream.RunInUIObserveOnUI().Subscribe(script => WebView.Eval(script)).DisposeWith(_viewModelSubscriptions);
                // Either property change calls AnimateWebView, which re-reads both values, so it
                // does not matter which one fired.
                vm.ObserveForChange(x => x.IsInjectingAppProxy, true)
                    .Merge(vm.ObserveForChange(x => x.ShowContent, true))
                    .RunInUI().Subscribe(_ => AnimateWebView()).DisposeWith(_viewModelSubscriptions);
            }, () => _viewModelSubscriptions.Clear());
        }

        private void AnimateWebView()
        {
            ViewModel.MatchSome(viewModel =>
            {
                // Checked first: hidden content wins over injection, forcing opacity 0 with no
                // animation.
                if (!viewModel.ShowContent)
                {
                    WebView.Opacity = 0;
                    return;
                }
                
                if (viewModel.IsInjectingAppProxy)
                {
                    // Tolerance check avoids restarting the fade when the opacity already sits at
                    // 0.2.
                    if (Math.Abs(WebView.Opacity - InjectingAppProxyOpacity) > double.Epsilon)
                    {
                        if (_platformInfo.IsSystemAnimationEnabled)
                        {
                            // The 250 ms fade is not awaited; with system animations off the
                            // opacity is set directly.
                            WebView.FadeTo(InjectingAppProxyOpacity,250);
                        }
                        else
                        {
                            WebView.Opacity = InjectingAppProxyOpacity;
                        }
                    }
                    return;
                }

                if (WebView.Opacity < 1)
                {
                    if (_platformInfo.IsSystemAnimationEnabled)
                    {
                        WebView.FadeTo(1,250);
                    }
                    else
                    {
                        WebView.Opacity = 1;
                    }
                }
            });
        }

        /// <summary>
        /// Returns the view model's answer, or false when no view model is bound; the snapshot is
        /// taken from WebView before the view model handles the back press.
        /// </summary>
        public bool OnBackButtonPressed() => ViewModel
            .Map(vm =>
            {
                if (vm.CanGoBack)
                {
                    SnapshotImage.AnimateSnapshot(WebView);
                }
                return vm.OnBackButtonPressed();
            })
            .Where(x => x)
            .ValueOr(() => false);

        public void Dispose()
        {
            WebView.DisposeHandler();
            this.TearDown();
        }
    }
}
