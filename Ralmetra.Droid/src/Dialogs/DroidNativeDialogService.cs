/*
 * Shows and hides dialogs on Android by putting a themed fragment of a page into the
 * dialogContainer of the current DialogActivity. Each show and hide first waits on a one-permit
 * semaphore. It releases it after its UI-thread work, or at once when the current activity is not
 * a DialogActivity, so these operations run one after another. _currentPage records what is shown
 * so hiding can run the page's disappearing animation, remove the fragment and clear the binding.
 * Message results are passed to the caller only after a hide has been requested, and are
 * throttled.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using AndroidX.Fragment.App;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Xamarin.Essentials;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Prism.Mvvm;
using Optional;
using Xamarin.Forms;
using Ralmetra.Options.Publication;
using Ralmetra.ViewModels;
using Page = Microsoft.Maui.Controls.Page;
using PopupPage = Mopups.Pages.PopupPage;

namespace Ralmetra.Droid.Dialogs
{
    public class DroidNativeDialogService : BaseNativeDialogService
    {
        /// <summary>
        /// Single permit that orders shows and hides. Every path releases it, either in a finally
        /// inside the UI-thread action or in the branch with no DialogActivity. A path that
        /// returned without releasing would block all later dialogs.
        /// </summary>
        private readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the subscription to the options-closed event. Assigning a new value disposes the
        /// previous one, and every hide sets it to Disposable.Empty.
        /// </summary>
        private readonly SerialDisposable _serialDisposable = new SerialDisposable();
        private static readonly Lazy<INativeDialogService> LazyInstance = new Lazy<INativeDialogService>(() => new DroidNativeDialogService());
        /// <summary>
        /// Holds the shown page, the object used for type checks and the fragment. The object is
        /// the view model for the options sheet but the dialog model for messages. It is None after
        /// a hide has removed a fragment.
        /// </summary>
        private Option<(Page view, BindableBase viewModel, AndroidX.Fragment.App.Fragment fragment)> _currentPage;

        private const int DelayBeforeDialogAppear = 10;
        /// <summary>
        /// Throttle window for message results. A result is emitted only after 200 ms pass with no
        /// newer result, so a second result within that window replaces the first.
        /// </summary>
        private static readonly TimeSpan DelayToHideDialogBeforeResult = TimeSpan.FromMilliseconds(200);

        public static INativeDialogService Instance => LazyInstance.Value;

        private DroidNativeDialogService()
        { }

        /// <summary>
        /// True whenever the dialog container holds any fragment, whether or not _currentPage is
        /// set.
        /// </summary>
        public override bool IsShowingDialog => GetCanHideDialog();

        public override async Task HideDialogAsync()
        {
            await DoHideDialog();
        }

        public override IObservable<Unit> ShowPublicationRatingView(Guid publicationId, string fromView)
        {
            this.LogDebug(nameof(ShowPublicationRatingView));

            return ObservableFactory.CreateUnit(async () =>
            {
                // Hides the sheet when its closed event arrives. The subscription uses Take(1), so
                // it fires at most once for each showing.
                async void PublicationOptionsClosedHandler(Ralmetra.Events.Options.PublicationOptionEvents.PublicationOptionsClosed _) => await DoHideDialog();

                var navigationParameters = new NavigationParameters
                {
                    {"PublicationId", publicationId},
                    {"SubMenu", Ralmetra.Options.Publication.MainOptionsViews.SubMenu.PublicationSubMenuKind.Main},
                    {"FromView", fromView}
                };

                // Acquired here and released in the finally on the UI thread, or in the None
                // branch when the current activity is not a DialogActivity.
                await _navigationSemaphore.WaitAsync();
                DialogActivity.Match(
                    activity =>
                    {
                        activity.RunOnUiThread(async () =>
                        {
                            try
                            {
                                // The early return still runs the finally, so a second request
                                // releases the semaphore without stacking another sheet.
                                if (IsShowingPublicationRatingView())
                                {
                                    this.LogDebug("ShowPublicationRatingView view already shown");
                                    return;
                                }

                                var viewModel = IoCContainer.Instance.Resolve<PublicationOptionsViewModel>();
                                PublicationOptionsView view = new PublicationOptionsView { BindingContext = viewModel };

                                var dialogFragment = view.CreateThemedFragment(activity);

                                // The order is Preparing before the fragment is committed and the
                                // view model initialized, then Appearing after a 100 ms delay.
                                view.Animation.Preparing(view.Content, view);

                                _currentPage = Option.Some((view as Page, viewModel as BindableBase, dialogFragment));
                                activity.SupportFragmentManager
                                    .BeginTransaction()
                                    .Replace(Resource.Id.dialogContainer, dialogFragment)
                                    .CommitAllowingStateLoss();

                                _serialDisposable.Disposable = EventsHub.EventsStream<Ralmetra.Events.Options.PublicationOptionEvents.PublicationOptionsClosed>().Take(1).ObserveOnUI().Subscribe(PublicationOptionsClosedHandler);

                                viewModel.Initialize(navigationParameters);

                                await Task.Delay(100);
                                await view.Animation.Appearing(view.Content, view);

                                // The appear-end command runs only when system animations are
                                // enabled, matching the check in DoHideDialog before the
                                // disappear-begin command.
                                if (IoCContainer.Instance.Resolve<IPlatformInfo>().IsSystemAnimationEnabled)
                                {
                                    view.AppearAnimationEndCommand.SomeNotNull()
                                        .MatchSome(command => command.Execute(view.AppearAnimationEndCommandParameter));
                                }
                            }
                            finally
                            {
                                RaisePropertyChanged(nameof(IsShowingDialog));
                                _navigationSemaphore.Release();
                            }
                        });
                    },
                    () =>
                    {
                        _navigationSemaphore.Release();
                    }
                );
            });
        }

        private bool IsShowingPublicationRatingView()
        {
            // False when nothing is tracked. True only when the tracked object implements
            // IPublicationOptionsViewModel, which is never the case for message dialogs, whose
            // tracked object is the dialog model.
            return _currentPage
                .Map(pageData => pageData.viewModel is IPublicationOptionsViewModel)
                .ValueOr(false);
        }

        public override IObservable<Ralmetra.Dialogs.Results.DialogResult> ShowMessage(IMessageDialogModel model)
        {
            this.LogDebug(nameof(ShowMessage));

            var navParameters = new NavigationParameters { { "model", model } };

            // Carries the model's results to the caller, so the returned stream can be delayed
            // until a hide has been requested and throttled.
            var overlayShape = new Subject<Ralmetra.Dialogs.Results.DialogResult>();
            Task.Factory.StartNew(async () =>
            {
                // The dialog is built on a background task that waits behind any running show or
                // hide. ShowOnActivity releases the semaphore.
                await _navigationSemaphore.WaitAsync();
                var dialogViewModel = IoCContainer.Instance.Resolve<MessageViewModel>();
                if (IsInViewer)
                {
                    dialogViewModel.ViewerMode = GetViewerMode().Some();
                }
                var dialogView = new DialogView { BindingContext = dialogViewModel };
                ShowOnActivity(model, dialogViewModel, dialogView, navParameters);
            });



            // Keeps the latest forwarding task, so completion waits until that result has been
            // pushed and OnNext comes before OnCompleted.
            Task pendingForward = Task.CompletedTask;
            model.ResultStream.Subscribe(result =>
            {
                // Each result first requests a hide, then is pushed. A later result replaces this
                // task, so completion awaits only the newest one.
                pendingForward = ForwardAfterHide(() => overlayShape.OnNext(result));
            }, async error =>
            {
                // On error the dialog is hidden before the error reaches the caller.
                await DoHideDialog();
                overlayShape.OnError(error);
            }, async () =>
            {
                await pendingForward;
                overlayShape.OnCompleted();
            });

            // Example: a result pushed at time t reaches the subscriber at t + 200 ms if no other
            // result arrives in between.
            return overlayShape.AsObservable().Throttle(DelayToHideDialogBeforeResult);
        }

        /// <summary>
        /// DoHideDialog returns once it holds the semaphore and has posted the hide to the UI
        /// thread. The forward therefore runs after that point, not necessarily after the fragment
        /// is removed.
        /// </summary>
        private async Task ForwardAfterHide(Action forward)
        {
            await DoHideDialog();
            forward();
        }

        public override void ShowToast(string message)
        {
            this.LogDebug(nameof(ShowToast));

            // The toast appears only when the current activity is a DialogActivity; otherwise the
            // call does nothing.
            DialogActivity.MatchSome(activity => activity.RunOnUiThread(() =>
            {
                var toast = Toast.MakeText(activity, message, ToastLength.Long);
                toast?.Show();
            }));
        }

        protected override bool IsInViewer => Xamarin.Essentials.Platform.CurrentActivity is ViewerActivity;

        private void ShowOnActivity(IDialogModel<Ralmetra.Dialogs.Results.DialogResult> model, Ralmetra.ViewModels.ViewModelBase dialogViewModel, PopupPage dialogView, NavigationParameters navParameters)
        {
            DialogActivity.Match(
                activity =>
                {
                    activity.RunOnUiThread(async () =>
                    {
                        try
                        {
                            var dialogFragment = dialogView.CreateThemedFragment(activity);
                            // The dialog model, not dialogViewModel, is stored as the tracked
                            // object. HideChoosePositionDialogAsync depends on this to read its
                            // Tag.
                            _currentPage = Option.Some((view: dialogView as Page, viewModel: model as BindableBase, fragment: dialogFragment));
                            dialogView.Animation?.Preparing(dialogView.Content, dialogView);
                            activity.SupportFragmentManager
                                .BeginTransaction()
                                .Replace(Resource.Id.dialogContainer, dialogFragment)
                                .CommitAllowingStateLoss();

                            dialogViewModel.Initialize(navParameters);

                            // DelayBeforeDialogAppear is 10 ms between committing the fragment and
                            // starting the appearing animation.
                            await Task.Delay(DelayBeforeDialogAppear);

                            // A page without an Animation skips straight to the finally.
                            await (dialogView.Animation?.Appearing(dialogView.Content, dialogView) ?? Task.CompletedTask);
                        }
                        finally
                        {
                            RaisePropertyChanged(nameof(IsShowingDialog));
                            _navigationSemaphore.Release();
                        }
                    });
                },
                () =>
                {
                    _navigationSemaphore.Release();
                }
            );
        }

        /// <summary>
        /// Some only when the current activity is a DialogActivity. Every show, hide and toast goes
        /// through this check.
        /// </summary>
        private Option<DialogActivity> DialogActivity
        {
            get
            {
                if (!(Xamarin.Essentials.Platform.CurrentActivity is DialogActivity activity))
                {
                    return Option.None<DialogActivity>();
                }

                return Option.Some(activity);
            }
        }

        private bool GetCanHideDialog()
        {
            this.LogDebug(nameof(GetCanHideDialog));

            var fragment = DialogActivity
                .FlatMap(activity =>
                {
                    try
                    {
                        // An exception during the lookup is logged and treated the same as an
                        // empty container, so the property returns false rather than throwing.
                        return activity.SupportFragmentManager.FindFragmentById(Resource.Id.dialogContainer).SomeNotNull();
                    }
                    catch (Exception e)
                    {
                        this.LogError("fragment not found", new FragmentNotFound(e));
                    }

                    return Option.None<AndroidX.Fragment.App.Fragment>();
                });

            return fragment
                .Map(_ => true)
                .ValueOr(false);
        }

        private async Task DoHideDialog()
        {
            this.LogDebug(nameof(DoHideDialog));

            // Waiting here makes a hide queue behind a show that is still animating in, so it does
            // not remove a half-built dialog.
            await _navigationSemaphore.WaitAsync();
            DialogActivity.Match(
                activity =>
                {
                    activity.RunOnUiThread(async () =>
                    {
                        try
                        {
                            // With an empty container nothing is removed and _currentPage is left
                            // as it was. The finally still clears the closed-event subscription.
                            if (activity.SupportFragmentManager.FindFragmentById(Resource.Id.dialogContainer) is AndroidX.Fragment.App.Fragment dialogFragment)
                            {
                                Task disappearingAnimationTask = null;
                                // MatchSome takes a synchronous action, so the disappearing
                                // animation is only started here and awaited after the lambda
                                // returns.
                                _currentPage.MatchSome(currPage =>
                                {
                                    if (currPage.view is PopupPage page)
                                    {
                                        disappearingAnimationTask = page.Animation?.Disappearing(page.Content, page);
                                    }

                                    if (currPage.viewModel is PublicationOptionsViewModel publicationOptions)
                                    {
                                        publicationOptions.OnNavigatedFrom(new NavigationParameters());

                                        if (currPage.view is RalmetraPopupPage popupPage)
                                        {
                                            var platform = IoCContainer.Instance.Resolve<IPlatformInfo>();
                                            if (!platform.IsSystemAnimationEnabled)
                                            {
                                                // This return leaves only the lambda. It skips the
                                                // disappear-begin command, but the fragment is still
                                                // removed below.
                                                return;
                                            }

                                            popupPage.DisappearAnimationBeginCommand.SomeNotNull()
                                                .MatchSome(command => command.Execute(popupPage.DisappearAnimationBeginCommandParameter));
                                        }
                                    }
                                });

                                // Null when the tracked view is not a PopupPage or has no
                                // Animation.
                                if (disappearingAnimationTask != null)
                                {
                                    await disappearingAnimationTask;
                                }

                                activity.SupportFragmentManager.BeginTransaction()
                                    .Remove(dialogFragment)
                                    .CommitAllowingStateLoss();

                                this.LogDebug($"{nameof(DoHideDialog)} dispose {dialogFragment} fragment");

                                dialogFragment.Dispose();

                                _currentPage.MatchSome(currPage =>
                                {
                                    // Clearing the binding context detaches the view from its view
                                    // model before the tracking is dropped.
                                    currPage.view.BindingContext = null;
                                });

                                _currentPage = Option.None<(Page, BindableBase, AndroidX.Fragment.App.Fragment)>();
                            }
                        }
                        finally
                        {
                            // Runs on every path, including an empty container, so a pending
                            // closed-event handler cannot trigger a second hide.
                            _serialDisposable.Disposable = Disposable.Empty;
                            RaisePropertyChanged(nameof(IsShowingDialog));
                            _navigationSemaphore.Release();
                        }
                    });
                },
                () =>
                {
                    _serialDisposable.Disposable = Disposable.Empty;
                    _navigationSemaphore.Release();
                }
            );
        }

        /// <summary>
        /// Hides only when the tracked object is a message model whose Tag is
        /// "ChoosePositionDialog"; any other dialog stays open.
        /// </summary>
        public async override Task HideChoosePositionDialogAsync()
        {
            var shouldHideDialog = false;
            _currentPage.MatchSome((currPage =>
            {
                // Skipped if the tracked page's model is not an IMessageDialogModel, for example
                // while the options sheet is shown.
                shouldHideDialog = currPage.viewModel is IMessageDialogModel messageModel && messageModel.Tag == "ChoosePositionDialog";
            }));

            if (shouldHideDialog)
            {
                await HideDialogAsync();
            }
        }
    }
}
