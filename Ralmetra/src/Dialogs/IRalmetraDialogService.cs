/*
 * App dialog service built on IDialogService. Each Show call returns an observable of that
 * dialog's result: a collection input, a password action, an optional Country, a rate-app or
 * report-error result, or an optional presentation mode. Dialogs with no result value return Unit.
 * CanConfigureKindleDialogBeOpened is a separate check for the configure dialog, which takes
 * NavigationParameters.
 */
using System;
using System.Reactive;
using Optional;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;
using Ralmetra.Shelf.Publication;
using Ralmetra.Shelf.Publication.PresentationMode;
using Prism.Navigation;

namespace Ralmetra.Dialogs;

public interface IRalmetraDialogService : IDialogService
{
    IObservable<Ralmetra.Mobile.Dialogs.InputDialogResult> ShowInputCollectionDialog();
    IObservable<Results.PasswordActionResult> ShowWrongPasswordDialog();
    IObservable<Option<Country>> ShowChooseCountryDialog();
    IObservable<Unit> ShowPublicationOptions(Guid publicationId, string fromView);
    IObservable<Unit> ShowCollectionOptions(Guid collectionId);
    IObservable<RateAppResult> ShowRateAppDialog();
    IObservable<ReportErrorResult> ShowReportErrorDialog();
    IObservable<Results.PasswordActionResult> ShowConfirmPasswordDialog();
    IObservable<Unit> ShowShelfFilters();
    IObservable<Option<Mobile.Common.Data.PresentationMode>> ShowChoosePresentationMode(ChoosePresentationMode data);
    IObservable<Unit> ShowKindleShelfFilters();
    IObservable<Unit> ShowKindleShelfInformation();
    IObservable<Unit> ShowConfigureKindle(NavigationParameters navigationParameters);
    /// <summary>
    /// Generic overload of the base ShowMessage. TEvent appears in neither the parameter nor the
    /// return type, so callers must name it explicitly.
    /// </summary>
    IObservable<DialogResult> ShowMessage<TEvent>(IMessageDialogModel model);
    bool CanConfigureKindleDialogBeOpened();
}
