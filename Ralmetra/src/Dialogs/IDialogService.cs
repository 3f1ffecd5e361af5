using System;
using System.Reactive;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs;

/// <summary>
/// Basic dialogs; results come back as streams.
/// </summary>
public interface IDialogService
{
    IObservable<DialogResult> ShowMessage(IMessageDialogModel model);
    void ShowToast(string message);
    IObservable<Unit> ShowPublicationRatingView(Guid publicationId, string fromView);
    /// <summary>
    /// Shows the question and runs onAllow on its positive answer, onDisallow on any other.
    /// </summary>
    void AskQuestion(IMessageDialogModel model, Action onAllow, Action onDisallow);
    bool IsShowingDialog { get; }
}
