using System.Reactive;
using System.Reactive.Linq;
using Mopups.Events;
using Mopups.Interfaces;
using Optional;
using Prism.Navigation;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs.Password;
using Ralmetra.Dialogs.RateApp;
using Ralmetra.Dialogs.ReportError;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication.PresentationMode;
using static Ralmetra.Events.Options.PublicationOptionEvents;
using static Ralmetra.Events.UiEvents;
using ViewNames = Ralmetra.Constants.Views;

namespace Ralmetra.Dialogs;

/// <summary>
/// The app's dialogs as popup pages: each is opened by navigating to its page (its model given
/// as the "model" parameter) and its result comes when the model, or the page's close event,
/// gives it; the popup is then closed. A sheet (publication or collection options, filters,
/// Kindle pages) opens only while no dialog is shown, and a dialog only while no page of its kind
/// is shown: a request that cannot open answers at once with the dialog's "nothing chosen".
/// Toasts and snack bars are the platform's.
/// </summary>
public abstract class DialogService : IRalmetraDialogService, ISnackBarService
{
    private readonly object _sync = new();
    private readonly List<string> _shown = new();

    private static IAppNavigationService Navigation => IoCContainer.Instance.Resolve<IAppNavigationService>();

    private static IPopupNavigation PopupNavigation => IoCContainer.Instance.Resolve<IPopupNavigation>();

    public IObservable<DialogResult> ShowMessage(IMessageDialogModel model) =>
        ShowDialog(ViewNames.DialogView, model, model.ResultStream, DialogResult.Cancel, isSheet: false, allowRepeat: true);

    public IObservable<DialogResult> ShowMessage<TEvent>(IMessageDialogModel model) => ShowMessage(model);

    public abstract void ShowToast(string message);

    public void AskQuestion(IMessageDialogModel model, Action onAllow, Action onDisallow) =>
        ShowMessage(model)
            .ObserveOnUI()
            .Subscribe(result => result.AnswerQuestion(onAllow, onDisallow));

    public virtual bool IsShowingDialog
    {
        get
        {
            lock (_sync)
            {
                return _shown.Count > 0;
            }
        }
    }

    public virtual IObservable<Unit> ShowPublicationRatingView(Guid publicationId, string fromView) =>
        ShowPublicationOptions(publicationId, fromView);

    public IObservable<Mobile.Dialogs.InputDialogResult> ShowInputCollectionDialog() =>
        ShowModelDialog(
            ViewNames.InputCollectionDialogView,
            IoCContainer.Instance.Resolve<ICollectionNameEditModel>(),
            model => model.ResultStream,
            new Mobile.Dialogs.InputDialogResult(Mobile.Dialogs.DialogResult.Negative, null),
            isSheet: false);

    public IObservable<PasswordActionResult> ShowWrongPasswordDialog() =>
        ShowModelDialog(ViewNames.PasswordActionDialogView, IoCContainer.Instance.Resolve<IPasswordActionDialogModel>(), model => model.ResultStream, PasswordActionResult.Cancel, isSheet: false);

    public IObservable<PasswordActionResult> ShowConfirmPasswordDialog() =>
        ShowModelDialog(ViewNames.PasswordActionDialogView, (IPasswordActionDialogModel)new ConfirmPasswordDialogModel(IoCContainer.Instance), model => model.ResultStream, PasswordActionResult.Cancel, isSheet: false);

    public IObservable<Option<Country>> ShowChooseCountryDialog() =>
        ShowModelDialog(ViewNames.ChooseCountryView, IoCContainer.Instance.Resolve<ChooseCountry.IChooseCountryContentViewModel>(), model => model.ResultStream, Option.None<Country>(), isSheet: false);

    public IObservable<RateAppResult> ShowRateAppDialog() =>
        ShowModelDialog(ViewNames.RateAppDialogView, (IRateAppDialogModel)new RateAppDialogModel(), model => model.ResultStream, RateAppResult.NoResult, isSheet: false);

    public IObservable<ReportErrorResult> ShowReportErrorDialog() =>
        ShowModelDialog(ViewNames.ReportErrorDialogView, (IReportErrorDialogModel)new ReportErrorDialogModel(), model => model.ResultStream, ReportErrorResult.Cancel, isSheet: false);

    public IObservable<Unit> ShowPublicationOptions(Guid publicationId, string fromView) =>
        ShowSheet(ViewNames.PublicationOptionsView, new NavigationParameters { { "PublicationId", publicationId }, { "FromView", fromView } },
            EventsHub.EventsStream<PublicationOptionsClosed>().Select(_ => Unit.Default));

    // The collection options' view model closes its popup itself (ClosePopup): the popped page ends the sheet.
    public IObservable<Unit> ShowCollectionOptions(Guid collectionId) =>
        ShowSheet(ViewNames.CollectionOptionsView, new NavigationParameters { { "CollectionId", collectionId } }, Observable.Empty<Unit>());

    public IObservable<Unit> ShowShelfFilters() =>
        ShowSheet(ViewNames.ShelfFiltersView, new NavigationParameters(),
            EventsHub.EventsStream<Events.UiEvents.ShelfFilterCloseRequested>().Select(_ => Unit.Default));

    public IObservable<Unit> ShowKindleShelfFilters() =>
        ShowSheet(ViewNames.KindleShelfFiltersView, new NavigationParameters(),
            EventsHub.EventsStream<Events.UiEvents.KindleShelfFilterCloseRequested>().Select(_ => Unit.Default));

    public IObservable<Unit> ShowKindleShelfInformation() =>
        ShowSheet(ViewNames.KindleShelfInformationView, new NavigationParameters(),
            EventsHub.EventsStream<Events.UiEvents.KindleShelfInformationCloseRequested>().Select(_ => Unit.Default));

    public IObservable<Unit> ShowConfigureKindle(NavigationParameters navigationParameters) =>
        ShowSheet(ViewNames.ConfigureKindleView, navigationParameters,
            EventsHub.EventsStream<Events.Shelf.KindleEvents.ConfigureKindleCloseRequested>().Select(_ => Unit.Default));

    public IObservable<Option<Mobile.Common.Data.PresentationMode>> ShowChoosePresentationMode(ChoosePresentationMode data) =>
        Open(ViewNames.ChoosePresentationModeView, new NavigationParameters { { "ChoosePresentationMode", data } },
            EventsHub.EventsStream<ChoosePresentationModeViewCloseRequested>().Select(e => e.Result),
            Option.None<Mobile.Common.Data.PresentationMode>(), isSheet: false, allowRepeat: false);

    public bool CanConfigureKindleDialogBeOpened()
    {
        lock (_sync)
        {
            return _shown.Count == 0;
        }
    }

    public void ShowSnackBar(string message) => ShowSnackBar(message, Option.None<Action>(), Option.None<Action>());

    public void ShowSnackBar(string message, Action onCancel) => ShowSnackBar(message, onCancel.SomeNotNull(), Option.None<Action>());

    public void ShowSnackBar(string message, Action onCancel, Action onDismiss) => ShowSnackBar(message, onCancel.SomeNotNull(), onDismiss.SomeNotNull());

    public abstract void DismissSnackBar();

    protected abstract void ShowSnackBar(string message, Option<Action> onCancel, Option<Action> onDismiss);

    private IObservable<TResult> ShowModelDialog<TModel, TResult>(string view, TModel model, Func<TModel, IObservable<TResult>> resultOf, TResult nothingChosen, bool isSheet, bool allowRepeat = false) =>
        ShowDialog(view, model, resultOf(model), nothingChosen, isSheet, allowRepeat);

    private IObservable<TResult> ShowDialog<TResult>(string view, object model, IObservable<TResult> result, TResult nothingChosen, bool isSheet, bool allowRepeat) =>
        Open(view, new NavigationParameters { { DialogViewModel<object>.ModelKey, model } }, result, nothingChosen, isSheet, allowRepeat);

    private IObservable<Unit> ShowSheet(string view, NavigationParameters parameters, IObservable<Unit> closed) =>
        Open(view, parameters, closed, Unit.Default, isSheet: true, allowRepeat: false);

    /// <summary>
    /// Navigates to the popup on subscription and gives its first result, closing the popup;
    /// a popup closed without a result (its page popped), or one that could not be shown, gives
    /// nothingChosen; unsubscribing before that closes it too.
    /// </summary>
    private IObservable<TResult> Open<TResult>(string view, INavigationParameters parameters, IObservable<TResult> result, TResult nothingChosen, bool isSheet, bool allowRepeat)
    {
        return Observable.Create<TResult>(observer =>
        {
            lock (_sync)
            {
                if ((isSheet && _shown.Count > 0) || (!allowRepeat && _shown.Contains(view)))
                {
                    observer.OnNext(nothingChosen);
                    observer.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                }

                _shown.Add(view);
            }

            var closed = 0;
            void Close()
            {
                if (Interlocked.Exchange(ref closed, 1) == 1)
                {
                    return;
                }

                lock (_sync)
                {
                    _shown.Remove(view);
                }

                Navigation.ClosePopup(view).Subscribe(_ => { }, _ => { });
            }

            var popped = Observable.FromEventPattern<PopupNavigationEventArgs>(
                    h => PopupNavigation.Popped += h,
                    h => PopupNavigation.Popped -= h)
                .Where(e => e.EventArgs.Page.GetType().Name == view)
                .Select(_ => nothingChosen);
            var subscription = result.Concat(Observable.Never<TResult>()).Merge(popped).Take(1).Subscribe(
                value =>
                {
                    Close();
                    observer.OnNext(value);
                    observer.OnCompleted();
                },
                observer.OnError);
            Navigation.NavigateTo(view, parameters).Subscribe(
                opened => opened.MatchNone(error =>
                {
                    this.LogWarning($"Dialog {view} could not be shown", error);
                    Close();
                    observer.OnNext(nothingChosen);
                    observer.OnCompleted();
                }),
                _ => { });

            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                subscription.Dispose();
                Close();
            });
        });
    }
}
