/*
 * Manages the reader settings overlay, shown over the viewer screen as a fragment in the
 * MetaBarHost container. OnCreateViewer discards any earlier view and fragment. It then builds, on
 * the UI thread, a settings view bound to a view model that is resolved once and kept, plus a
 * themed fragment for the viewer activity in front. Opening replaces the container's content with
 * that fragment and plays the popup's appearing animation; going back plays the disappearing
 * animation and removes the fragment. Opens and closes share one semaphore so they never overlap,
 * and each raises a CanGoBack change when done.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.ReaderSettings;
using Ralmetra.Viewer.Font;
using Optional;
using Prism.Mvvm;
using Mopups.Interfaces.Animations;
using Mopups.Pages;
using Xamarin.Essentials;
using Microsoft.Maui.Controls;

namespace Ralmetra.Droid.UI
{
    public class DroidViewerNavigationService : BindableBase, IViewerNavigationService
    {
        private static readonly Lazy<IViewerNavigationService> LazyInstance = new Lazy<IViewerNavigationService>(
            () => new DroidViewerNavigationService());

        private const int NavigateToSettingsDelay = 10;
        /// <summary>
        /// Set when the settings popup opens and cleared when it is removed or cleaned up; DoGoBack
        /// reads its page to find the disappearing animation.
        /// </summary>
        private Option<(Page Page, Fragment Fragment)> _currentPage;

        private Option<(ReaderSettingsView View, Fragment Fragment, ViewerActivity Activity)> _viewer;
        private Option<ReaderSettingsViewModel> _readerSettingsViewModel;
        private Option<ReaderSettingsView> _readerSettingsView;

        /// <summary>
        /// Allows one open or close at a time. The semaphore is released inside the UI-thread
        /// callback, or at once when there is no viewer activity, so the next navigation waits
        /// until that callback has finished.
        /// </summary>
        private readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);

        private DroidViewerNavigationService()
        {
        }

        public static IViewerNavigationService Instance => LazyInstance.Value;

        /// <summary>
        /// Read fresh from the fragment manager each time, so it is true exactly while some
        /// fragment occupies MetaBarHost in the viewer activity in front.
        /// </summary>
        public bool CanGoBack => GetCanGoBack();

        public async Task GoBackAsync()
        {
            await DoGoBack();
        }

        /// <summary>
        /// If the current activity is not a ViewerActivity, the callback never runs and the
        /// semaphore is released at once, so later navigations do not wait forever.
        /// </summary>
        public async Task NavigateToSettingsPopupAsync()
        {
            this.LogDebug("NavigateToSettingsPopupAsync started");
            await _navigationSemaphore.WaitAsync();
            this.LogDebug("NavigateToSettingsPopupAsync navigation semaphore acquired");

            // The async UI-thread work is not awaited here, so the returned task can complete
            // before the popup has appeared; the semaphore still keeps later opens and closes in
            // order.
            ViewerActivity.Match(activity => activity.RunOnUiThread(async () =>
            {
                try
                {
                    await _viewer.MatchAsync(
                        async viewer =>
                        {
                            // Recorded before the transaction so that a later DoGoBack can find
                            // this page's disappearing animation.
                            _currentPage = Option.Some((Page: (Page)viewer.View, Fragment: viewer.Fragment));

                            // Preparing runs before the fragment is attached, so the popup is
                            // already in the animation's starting state when it first appears.
                            Animation(viewer.View)
                                .MatchSome(result => result.animation.Preparing(result.view, (PopupPage)viewer.View));

                            this.LogDebug("NavigateToSettingsPopupAsync beginning fragment transaction");
                            activity.SupportFragmentManager
                                .BeginTransaction()
                                .Replace(Resource.Id.MetaBarHost, viewer.Fragment)
                                .Commit();
                            this.LogDebug("NavigateToSettingsPopupAsync fragment transaction committed");

                            // Commit only schedules the transaction, and the short delay yields
                            // the UI thread so the transaction can run before the appearing
                            // animation starts.
                            await Task.Delay(NavigateToSettingsDelay);

                            this.LogDebug("NavigateToSettingsPopupAsync starting appearing animation");
                            await Animation(viewer.View).MatchSomeAsync(async result =>
                                await result.animation.Appearing(result.view, (PopupPage)viewer.View));

                            this.LogDebug("NavigateToSettingsPopupAsync appearing animation finished");
                        },
                        () => this.LogDebug("No viewer found in NavigateToSettingsPopupAsync"));
                }
                finally
                {
                    // Raised in finally so bindings see the new CanGoBack even when no viewer was
                    // found or the animation threw.
                    RaisePropertyChanged(nameof(CanGoBack));
                    _navigationSemaphore.Release();
                    this.LogDebug("NavigateToSettingsPopupAsync navigation semaphore released");
                }
            }), () => _navigationSemaphore.Release());

            this.LogDebug("NavigateToSettingsPopupAsync finished");
        }

        public void OnCreateViewer()
        {
            this.LogDebug("OnCreateViewer started");

            // The earlier view and fragment are disposed first, so a recreated viewer does not
            // reuse a fragment made for a destroyed activity.
            CleanUp();

            // Init runs asynchronously through the UI scheduler, so OnCreateViewer returns before
            // the fragment exists; an open requested before then finds no viewer and only logs.
            ObservableFactory.CreateUnit(async () =>
                {
                    await Init();
                })
                .RunInUIObserveOnUI()
                .Subscribe();

            this.LogDebug("OnCreateViewer finished");
        }

        public void OnDestroyViewer()
        {
            this.LogDebug("OnDestroyViewer started");

            // Dropping the view model here makes the next Init refresh the font cache and resolve
            // a new view model.
            _readerSettingsViewModel = Option.None<ReaderSettingsViewModel>();
            _readerSettingsView = Option.None<ReaderSettingsView>();
            CleanUp();

            this.LogDebug("OnDestroyViewer finished");
        }

        private Option<ViewerActivity> ViewerActivity =>
            Platform.CurrentActivity is ViewerActivity activity
                ? Option.Some(activity)
                : Option.None<ViewerActivity>();

        private bool GetCanGoBack()
        {
            var result = false;

            ViewerActivity.MatchSome(activity =>
            {
                var overlayFragment =
                    activity.SupportFragmentManager.FindFragmentById(Resource.Id.MetaBarHost);
                result = overlayFragment != null;
            });
            return result;
        }

        private async Task DoGoBack()
        {
            await _navigationSemaphore.WaitAsync();
            ViewerActivity.Match(activity => activity.RunOnUiThread(async () =>
            {
                try
                {
                    var overlayFragment =
                        activity.SupportFragmentManager.FindFragmentById(Resource.Id.MetaBarHost);
                    // With no overlay attached, nothing is removed and _currentPage is left as it
                    // is.
                    if (overlayFragment != null)
                    {
                        Task disappearingAnimationTask = null;
                        // The animation comes from the page recorded when the popup opened; if
                        // none was recorded, as after CleanUp, the fragment is removed without
                        // animation.
                        _currentPage.MatchSome(currPage =>
                        {
                            if (currPage.Page is PopupPage popupPage)
                            {
                                disappearingAnimationTask =
                                    popupPage.Animation?.Disappearing(popupPage.Content, popupPage);
                            }
                        });

                        if (disappearingAnimationTask != null)
                        {
                            await disappearingAnimationTask;
                        }

                        activity.SupportFragmentManager
                            .BeginTransaction()
                            .Remove(overlayFragment)
                            .Commit();
                        _currentPage = Option.None<(Page Page, Fragment Fragment)>();
                    }
                }
                finally
                {
                    RaisePropertyChanged(nameof(CanGoBack));
                    _navigationSemaphore.Release();
                }
            }), () => _navigationSemaphore.Release());
        }

        /// <summary>
        /// Disconnects the page's handler before the view and the fragment are disposed, and always resets _currentPage.
        /// The view model is kept, so a reopened viewer reuses it.
        /// </summary>
        private void CleanUp()
        {
            this.LogDebug("CleanUp started");

            _currentPage = Option.None<(Page Page, Fragment Fragment)>();
            _viewer.MatchSome(x =>
            {
                x.View.Handler
                    .SomeNotNull()
                    .MatchSome(handler => handler.DisconnectHandler());
                x.View.Dispose();
                x.Fragment.Dispose();
            });
            _viewer = Option.None<(ReaderSettingsView View, Fragment Fragment, ViewerActivity Activity)>();

            this.LogDebug("CleanUp finished");
        }

        private async Task Init()
        {
            this.LogDebug("Init started");

            // The font cache is refreshed and the view model resolved only while none is held;
            // later creations reuse the kept view model.
            await _readerSettingsViewModel.MatchNoneAsync(async () =>
            {
                await IoCContainer.Instance.Resolve<IViewerFontCache>().Refresh(false);
                _readerSettingsViewModel = Option.Some(IoCContainer.Instance.Resolve<ReaderSettingsViewModel>());
            });

            _readerSettingsViewModel.MatchSome(viewModel =>
            {
                // A new view is built on every Init, even when the view model is reused, since
                // CleanUp disposed the previous view.
                _readerSettingsView = Option.Some(new ReaderSettingsView
                {
                    BindingContext = viewModel
                });
            });

            // Without a viewer activity in front, no fragment is made and _viewer stays empty, so
            // opening the settings only logs.
            ViewerActivity.MatchSome(activity =>
            {
                this.LogDebug("Init creating fragment");

                _readerSettingsView.MatchSome(view =>
                {
                    var fragment = view.CreateThemedFragment(activity);

                    _viewer = Option.Some((View: view, Fragment: fragment, Activity: activity));
                });
            });

            this.LogDebug("Init finished");
        }

        private static Option<(IPopupAnimation animation, View view)> Animation(ReaderSettingsView view)
        {
            // Pairs the popup's animation with its content view; both opening steps use the pair,
            // first to prepare and then to play the appearing animation.
            return view.Animation.SomeNotNull().Merge(view.Content.SomeNotNull());
        }
    }
}
