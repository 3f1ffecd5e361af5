using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events;
using Ralmetra.Mobile.IoC;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;
using Optional;
using Prism.AppModel;
using Prism.Navigation;

namespace Ralmetra.Navigation
{
    /// <summary>
    /// Navigation of the app's window: pages are resolved from the container by their name
    /// (Constants.Views). A popup page goes onto the popup stack, any other page is pushed modally
    /// over the window's navigation page, or (absolute) becomes the new root. The view models
    /// (BindingContext) are told Initialize, OnNavigatedTo, OnNavigatedFrom and Destroy as their
    /// pages come and go, and OnResume/OnSleep as the app or main view starts and stops.
    /// Navigation starts at the call; the returned observable replays its outcome.
    /// </summary>
    public class AppNavigationService : IAppNavigationService, IDisposable
    {
        private readonly IContainer _container;
        private readonly CompositeDisposable _subscriptions = new();
        private readonly Dictionary<Page, string> _popupNames = new();

        public AppNavigationService(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));

            _subscriptions.Add(EventsHub.EventsStream<AppEvents.AppEntersForeground>().Select(_ => Unit.Default)
                .Merge(EventsHub.EventsStream<UiEvents.MainViewStarted>().Select(_ => Unit.Default))
                .Subscribe(_ => CurrentLifecycleAware().MatchSome(vm => vm.OnResume())));
            _subscriptions.Add(EventsHub.EventsStream<AppEvents.AppEntersBackground>().Select(_ => Unit.Default)
                .Merge(EventsHub.EventsStream<UiEvents.MainViewStopped>().Select(_ => Unit.Default))
                .Subscribe(_ => CurrentLifecycleAware().MatchSome(vm => vm.OnSleep())));
        }

        private IPopupNavigation Popups => _container.Resolve<IPopupNavigation>();

        private Option<Window> Window => _container.Resolve<IAppWindowManager>().GetWindow(Application.Current).SomeNotNull();

        private Option<NavigationPage> RootNavigationPage => Window.FlatMap(w => (w.Page as NavigationPage).SomeNotNull());

        public IObservable<Option<Unit, Exception>> NavigateTo(string target, bool absolute = false, bool animate = true) =>
            NavigateTo(target, new NavigationParameters(), absolute, animate);

        public IObservable<Option<Unit, Exception>> NavigateTo(string target, INavigationParameters navParams, bool absolute = false, bool animate = true)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (navParams == null) throw new ArgumentNullException(nameof(navParams));

            return Run(async () =>
            {
                var page = _container.Resolve<Page>(target);
                ViewModelOf(page).MatchSome(vm => (vm as IInitialize)?.Initialize(navParams));
                var previous = CurrentPage();

                if (page is PopupPage popup)
                {
                    previous.MatchSome(p => NavigatedFrom(p, navParams));
                    _popupNames[popup] = target;
                    await Popups.PushAsync(popup, animate);
                }
                else if (absolute || !RootNavigationPage.HasValue)
                {
                    var removed = AllPages().ToList();
                    removed.ForEach(p => NavigatedFrom(p, navParams));
                    await Popups.PopAllAsync(false);
                    SetRoot(page);
                    removed.ForEach(Destroy);
                }
                else
                {
                    previous.MatchSome(p => NavigatedFrom(p, navParams));
                    await RootNavigationPage.ValueOr(() => throw new InvalidOperationException("No navigation page")).Navigation.PushModalAsync(page, animate);
                }

                NavigatedTo(page, navParams);
            });
        }

        public IObservable<Option<Unit, Exception>> GoBack(bool animate = true) => GoBack(new NavigationParameters(), animate);

        public IObservable<Option<Unit, Exception>> GoBack(INavigationParameters navParams, bool animate = true)
        {
            if (navParams == null) throw new ArgumentNullException(nameof(navParams));

            return Run(async () =>
            {
                var leaving = CurrentPage().ValueOr(() => throw new InvalidOperationException("No page is shown"));
                NavigatedFrom(leaving, navParams);
                if (leaving is PopupPage popup)
                {
                    await Popups.RemovePageAsync(popup, animate);
                    _popupNames.Remove(popup);
                }
                else
                {
                    var navPage = RootNavigationPage.ValueOr(() => throw new InvalidOperationException("No navigation page"));
                    if (navPage.Navigation.ModalStack.Count > 0)
                        await navPage.Navigation.PopModalAsync(animate);
                    else if (navPage.Navigation.NavigationStack.Count > 1)
                        await navPage.PopAsync(animate);
                    else
                        throw new InvalidOperationException("There is no page to go back to");
                }

                Destroy(leaving);
                CurrentPage().MatchSome(p => NavigatedTo(p, navParams));
            });
        }

        public bool WillHandleBackNavigation() => Popups.PopupStack.Count > 0;

        public IObservable<Option<Unit, Exception>> ResetNavigationStack(string target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            return NavigateTo(target, new NavigationParameters(), true, false);
        }

        /// <summary>
        /// Closes the popup shown under viewName and every popup shown after it.
        /// </summary>
        public IObservable<Option<Unit, Exception>> ClosePopup(string viewName)
        {
            if (viewName == null) throw new ArgumentNullException(nameof(viewName));

            return Run(async () =>
            {
                var stack = Popups.PopupStack.ToList();
                var index = stack.FindLastIndex(p => _popupNames.TryGetValue(p, out var name) && name == viewName);
                if (index < 0)
                {
                    throw new InvalidOperationException($"Popup {viewName} is not shown");
                }

                var navParams = new NavigationParameters();
                foreach (var popup in stack.Skip(index).Reverse())
                {
                    NavigatedFrom(popup, navParams);
                    await Popups.RemovePageAsync(popup);
                    _popupNames.Remove(popup);
                    Destroy(popup);
                }

                CurrentPage().MatchSome(p => NavigatedTo(p, navParams));
            });
        }

        public IObservable<Option<Unit, Exception>> WaitToRemoveAllPopups() => WaitToRemoveAllPopups(CancellationToken.None);

        /// <summary>
        /// Some once the popup stack is empty (at once if it is); None with the cancellation when
        /// the token is cancelled first.
        /// </summary>
        public IObservable<Option<Unit, Exception>> WaitToRemoveAllPopups(CancellationToken token) =>
            Run(async () =>
            {
                var popups = Popups;
                var emptied = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                EventHandler<Mopups.Events.PopupNavigationEventArgs> onPopped = (_, _) =>
                {
                    if (popups.PopupStack.Count == 0) emptied.TrySetResult(true);
                };
                popups.Popped += onPopped;
                try
                {
                    if (popups.PopupStack.Count == 0) return;
                    await emptied.Task.WaitAsync(token);
                }
                finally
                {
                    popups.Popped -= onPopped;
                }
            });

        public IObservable<Option<Unit, Exception>> PopAllPopups(bool animate = true) =>
            Run(async () =>
            {
                var navParams = new NavigationParameters();
                var popups = Popups.PopupStack.Reverse().ToList();
                popups.ForEach(p => NavigatedFrom(p, navParams));
                await Popups.PopAllAsync(animate);
                popups.ForEach(p =>
                {
                    _popupNames.Remove(p);
                    Destroy(p);
                });
                if (popups.Count > 0)
                {
                    CurrentPage().MatchSome(p => NavigatedTo(p, navParams));
                }
            });

        public bool IsPopupOfTypeOnTop<T>() where T : PopupPage => Popups.PopupStack.LastOrDefault() is T;

        /// <summary>
        /// The page the user sees (a popup on top of the others), or null before the first page.
        /// </summary>
        public Page Current() => CurrentPage().ValueOr((Page)null);

        public void Dispose() => _subscriptions.Dispose();

        private IObservable<Option<Unit, Exception>> Run(Func<Task> navigation)
        {
            async Task<Option<Unit, Exception>> Guarded()
            {
                try
                {
                    await navigation();
                    return Option.Some<Unit, Exception>(Unit.Default);
                }
                catch (Exception e)
                {
                    this.LogError("Navigation failed", e);
                    return Option.None<Unit, Exception>(e);
                }
            }

            return Guarded().ToObservable();
        }

        private void SetRoot(Page page)
        {
            var navigationPage = new NavigationPage(page);
            Window.Match(
                window => window.Page = navigationPage,
                () => _container.Resolve<IAppWindowManager>().OpenWindow(new RalmetraWindow(navigationPage)));
        }

        /// <summary>
        /// The page the user sees: the top popup, else the top modal page, else the top of the
        /// navigation stack.
        /// </summary>
        private Option<Page> CurrentPage() =>
            Popups.PopupStack.LastOrDefault().SomeNotNull<Page>()
                .Else(() => RootNavigationPage.FlatMap(n => n.Navigation.ModalStack.LastOrDefault().SomeNotNull()))
                .Else(() => RootNavigationPage.FlatMap(n => n.CurrentPage.SomeNotNull()));

        /// <summary>
        /// The screen under the popups; a page that hosts views lends its current view.
        /// </summary>
        private Option<IApplicationLifecycleAware> CurrentLifecycleAware() =>
            RootNavigationPage.FlatMap(n => n.Navigation.ModalStack.LastOrDefault().SomeNotNull().Else(n.CurrentPage.SomeNotNull()))
                .FlatMap(page => page is IViewHost host
                    ? host.CurrentView.FlatMap(view => view.BindingContext.SomeNotNull())
                    : page.BindingContext.SomeNotNull())
                .FlatMap(vm => (vm as IApplicationLifecycleAware).SomeNotNull());

        private IEnumerable<Page> AllPages() =>
            Popups.PopupStack.Reverse<Page>()
                .Concat(RootNavigationPage.Map(n => n.Navigation.ModalStack.Reverse().Concat(n.Navigation.NavigationStack.Reverse())).ValueOr(Enumerable.Empty<Page>()));

        private static Option<object> ViewModelOf(Page page) => page.BindingContext.SomeNotNull();

        private static void NavigatedFrom(Page page, INavigationParameters navParams) =>
            ViewModelOf(page).MatchSome(vm => (vm as INavigatedAware)?.OnNavigatedFrom(navParams));

        private static void NavigatedTo(Page page, INavigationParameters navParams) =>
            ViewModelOf(page).MatchSome(vm => (vm as INavigatedAware)?.OnNavigatedTo(navParams));

        private static void Destroy(Page page)
        {
            ViewModelOf(page).MatchSome(vm =>
            {
                (vm as IDestructible)?.Destroy();
                (vm as IDisposable)?.Dispose();
            });
            (page as IDisposable)?.Dispose();
        }
    }
}
