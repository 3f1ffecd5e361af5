using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Optional;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dialogs;

/// <summary>
/// What every platform's native dialog service shares: a question answered through ShowMessage,
/// the choose-position dialog (a message dialog tagged ChoosePositionDialogTag whose content lists
/// this device's and the server's position; picking one closes it with that position, any other
/// close gives none), the reader's colour mode for dialogs opened in the viewer, and the change
/// notification of IsShowingDialog. The platform shows and hides the dialogs.
/// </summary>
public abstract class BaseNativeDialogService : INativeDialogService
{
    /// <summary>
    /// The Tag of the choose-position dialog's model: HideChoosePositionDialogAsync hides the shown
    /// dialog only when its model carries it.
    /// </summary>
    public const string ChoosePositionDialogTag = "ChoosePositionDialog";

    public event PropertyChangedEventHandler PropertyChanged;

    public abstract bool IsShowingDialog { get; }

    /// <summary>
    /// True while the foreground screen is the reader: dialogs then take the reader's colour mode.
    /// </summary>
    protected abstract bool IsInViewer { get; }

    public abstract IObservable<DialogResult> ShowMessage(IMessageDialogModel model);

    public abstract void ShowToast(string message);

    public abstract IObservable<Unit> ShowPublicationRatingView(Guid publicationId, string fromView);

    public abstract Task HideDialogAsync();

    public abstract Task HideChoosePositionDialogAsync();

    public void AskQuestion(IMessageDialogModel model, Action onAllow, Action onDisallow) =>
        ShowMessage(model).ObserveOnUI().Subscribe(result => result.AnswerQuestion(onAllow, onDisallow));

    public IObservable<Option<PositionItem>> ShowChoosePositionDialog(string title, PositionItem local, PositionItem remote)
    {
        var content = new ChoosePositionContentViewModel(local, remote);
        if (IsInViewer)
        {
            content.ViewerMode = GetViewerMode().Some();
        }

        var model = new MessageDialogModel(title, null, null, StringResources.Cancel, tag: ChoosePositionDialogTag)
        {
            Content = new ChoosePositionContentView { BindingContext = content }
        };
        content.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ChoosePositionContentViewModel.SelectedItem))
            {
                model.PositiveCommand.Execute(null);
            }
        };

        return ShowMessage(model).Select(result => result == DialogResult.Positive ? content.SelectedItem : Option.None<PositionItem>());
    }

    /// <summary>
    /// A shown dialog may be closed by back navigation; with none shown there is nothing to close.
    /// </summary>
    public virtual bool CanCloseCurrentDialog() => IsShowingDialog;

    protected ViewerMode GetViewerMode() =>
        IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IReaderSettings settings) => settings.Mode);

    protected void RaisePropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
