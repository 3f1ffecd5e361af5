/*
 * Extends IDialogService with change notification, async hiding and a choose-position dialog that
 * returns Option<PositionItem>. IsShowingDialog repeats the base member, and one public property
 * in an implementing class serves both.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Optional;

namespace Ralmetra.Dialogs;

public interface INativeDialogService : IDialogService, INotifyPropertyChanged
{
    bool IsShowingDialog { get; }

    Task HideDialogAsync();
    IObservable<Option<PositionItem>> ShowChoosePositionDialog(string title, PositionItem local, PositionItem remote);

    Task HideChoosePositionDialogAsync();
    bool CanCloseCurrentDialog();
}
