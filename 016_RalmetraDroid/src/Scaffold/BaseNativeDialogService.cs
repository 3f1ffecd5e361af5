// SCAFFOLD (round 4 only): stands for BaseNativeDialogService until the dialogs branch writes it; delete with it.
namespace Ralmetra.Dialogs { public abstract class BaseNativeDialogService { 
public virtual System.IObservable<Ralmetra.Dialogs.Results.DialogResult> ShowMessage(IMessageDialogModel model) => null;
public virtual void ShowToast(string m){}
protected virtual bool IsInViewer => false;
public virtual System.Threading.Tasks.Task HideChoosePositionDialogAsync() => null;
public virtual bool IsShowingDialog => false;
public virtual System.Threading.Tasks.Task HideDialogAsync() => null;
public virtual System.IObservable<System.Reactive.Unit> ShowPublicationRatingView(System.Guid publicationId, string fromView) => null;
} }
