/*
 * Shows dialogs and toasts on the activity supplied by a subclass and remembers the tag of the
 * most recently shown dialog. Dialogs that return results go through the generic Show and
 * ShowDialogWithResult. Dialogs with no result, such as the progress dialog, go through the void
 * Show and ShowDialog. Both paths first check that the activity can show a dialog. If a tracked
 * dialog is still present, they wait for it to go away, then create and show the new dialog under
 * _dialogSync and record its tag. The tag is cleared when a result flows through the returned
 * stream, or when HideDialog dismisses the dialog with that tag.
 */
using System;
using Android.OS;
using System.Threading;
using System.Reactive;
using Ralmetra.Mobile.UI;
using System.Reactive.Linq;
using Android.Widget;
using System.Reactive.Disposables;
using System.Collections.Generic;
using Android.Support.V4.App;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public abstract class DialogService : IDialogService
    {
        /// <summary>
        /// Resolved from the IoC container on first use, not at construction.
        /// </summary>
        private Lazy<IScheduleProvider> _scheduleProvider { get; } = new Lazy<IScheduleProvider>(() => IoCContainer.Instance.Resolve<IScheduleProvider>());
        /// <summary>
        /// Guards CurrentDialogTag and every create, show and dismiss step, so showing and hiding
        /// never interleave.
        /// </summary>
        private readonly object _dialogSync = new object();
        private const string Tag = nameof(DialogService);


        /// <summary>
        /// Completes at once without emitting a value; it is returned when no activity can show a
        /// dialog.
        /// </summary>
        public static IObservable<T> EmptyResult<T>() => Observable.Empty<T>();

        private Lazy<ILogService> _logService { get; } = new Lazy<ILogService>(() => IoCContainer.Instance.Resolve<ILogService>());

        private IScheduleProvider ScheduleProvider => _scheduleProvider.Value;

        /// <summary>
        /// Null means no tracked dialog. IsDialogShown and the wait-before-show logic depend on it.
        /// </summary>
        protected string CurrentDialogTag { get; set; }

        private ILogService LogService => _logService.Value;

        public IObservable<DialogResult> ShowMessageDialog(string content, string positive = null, string negative = null, string title = null)
        {
            return Show(() => CreateMessageDialog(content, positive, negative, title));
        }



        public IObservable<DialogResult> ShowMessageDialog(Func<IDialogView> content, string positive = null, string negative = null, string title = null)
        {
            return Show(() => CreateMessageDialog(content, positive, negative, title));
        }

        private IDialogWithResult<DialogResult> CreateMessageDialog(Func<IDialogView> content, string positive = null, string negative = null, string title = null)
        {
            return Android.DialogFragments.MessageDialogFragment.NewInstance(content.Invoke().View as global::Android.Views.View, positive, negative, title);
        }

        public void ShowToast(string message, int duration = 2000)
        {
            CurrentActivity?.Activity?.RunOnUiThread(() =>
            {
                // The duration in milliseconds is mapped to Android's two lengths. For example,
                // 2000 gives Short, and anything from 3500 upward gives Long.
                Toast.MakeText(CurrentActivity.Context, message, duration < 3500 ? ToastLength.Short : ToastLength.Long).Show();
            });
        }

        public void ShowProgressDialog(string title, string content)
        {
            LogService.Debug(Tag, $"{nameof(ShowProgressDialog)} started title={title} content={content}");
            // Uses the void Show path, so the progress dialog appears without the caller
            // subscribing to anything.
            Show(() => ProgressMaterialDialogFragment.NewInstance(title, content));
            LogService.Debug(Tag, $"{nameof(ShowProgressDialog)} finished title={title} content={content}");
        }

        public void HideProgressDialog(object owner = null)
        {
            LogService.Debug(Tag, $"{nameof(HideProgressDialog)} started owner={owner}");
            // Relies on the progress fragment using this literal tag. The same string is checked
            // in ShowDialog.
            HideDialog("ProgressDialogFragment", owner);
            LogService.Debug(Tag, $"{nameof(HideProgressDialog)} finished owner={owner}");
        }

        public IObservable<DialogListResult<T>> ShowListDialog<T>(
            IEnumerable<T> listItems,
            string cancelOption = null,
            string title = null,
            bool cancelable = false) where T : DialogListItem
        {
            return Show(() => ListDialogFragment<T>.NewInstance(listItems, cancelOption, title, cancelable));
        }

        public IObservable<DialogResult> ShowPagedDialog(Func<IEnumerable<IDialogView>> dialogPages, string nextPageText)
        {
            return Show(() => PagedDialogFragment.NewInstance(dialogPages.Invoke(), nextPageText));
        }

        public IObservable<T> ShowCustomDialog<T>(Func<IDialogViewWithResult<T>> content, string cancelText = null)
        {
            return Show(() => CustomDialogWithResult<T>.NewInstance(content.Invoke(), cancelText));
        }

        public IObservable<InputDialogResult> ShowInputDialog(
            string title,
            string content,
            string inputHint,
            string prefillInput,
            string positiveText,
            string negativeText,
            Func<char, ValidatorResult> inputValidator = null)
        {
            return Show(() => InputDialogFragment.NewInstance(title, content, inputHint, prefillInput, positiveText, negativeText, inputValidator));
        }

        public bool IsDialogShown => CurrentDialogTag != null;

        public void HideCurrentDialog()
        {
            LogService.Debug(Tag, $"{nameof(HideCurrentDialog)} started");
            try
            {
                // The tag is copied once, so the null check and the hide use the same value even
                // if another thread clears it.
                var currTag = CurrentDialogTag;
                if (currTag == null)
                {
                    return;
                }
                HideDialog(currTag);
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(HideCurrentDialog)} finished");
            }
        }

        public void HideDialog(string dialogTag, object owner = null)
        {
            LogService.Debug(Tag, $"{nameof(HideDialog)} started dialogTag={dialogTag} owner={owner}");
            try
            {
                var currentActivity = CurrentActivity;
                LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} currentActivity={currentActivity}");
                // A null owner lets any caller hide the dialog. A non-null owner must be the same
                // reference as the current activity.
                if (owner != null && owner != currentActivity)
                {
                    LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} owner not match");
                    return; // only owner of the dialog can hide it
                }
                if (currentActivity != null)
                {
                    LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} before executing pending fragment transactions");
                    // Pending fragment transactions are flushed on the UI thread so that a dialog
                    // committed just before is findable by tag. The calling thread blocks until
                    // that happens. When called from the UI thread, RunOnUiThread runs the action
                    // immediately, so the wait does not deadlock.
                    var pendingTransactionsExecuted = new ManualResetEventSlim();
                    // execute pending transactions
                    currentActivity.Activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            currentActivity?.SupportFragmentManager?.ExecutePendingTransactions();
                            LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} executed pending fragment transactions");
                        }
                        catch (Java.Lang.NullPointerException)
                        {
                            return;
                        }
                        finally
                        {
                            // Set in finally, so the waiting thread is released even when the
                            // flush throws.
                            pendingTransactionsExecuted.Set();
                            LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} after executing pending fragment transactions");
                        }
                    });
                    LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} waiting for executing pending fragment transactions");
                    pendingTransactionsExecuted.Wait();
                }

                LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} before lock");
                lock (_dialogSync)
                {
                    LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} entered lock");
                    var dialog = currentActivity?.FindDialog<DialogFragment>(dialogTag);
                    // A dialog is left alone when it is not found or the activity is not visible.
                    // In that case CurrentDialogTag is also left unchanged.
                    if (dialog == null || !currentActivity.IsVisible)
                    {
                        return;
                    }
                    dialog.Dismiss();
                    // The tracked tag is cleared only if this was the tracked dialog. Hiding the
                    // progress dialog while another dialog is tracked leaves that other tag in
                    // place.
                    if (dialogTag == CurrentDialogTag)
                    {
                        CurrentDialogTag = null;
                    }
                }
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(HideDialog)} dialogTag={dialogTag} left lock");
                LogService.Debug(Tag, $"{nameof(HideDialog)} finished dialogTag={dialogTag} owner={owner}");
            }
        }

        /// <summary>
        /// The activity that dialogs are attached to. It may be null, and every caller checks for
        /// that.
        /// </summary>
        protected abstract IBaseActivity CurrentActivity { get; }

        private IObservable<T> Show<T>(Func<IDialogWithResult<T>> dialogFactory)
        {
            LogService.Debug(Tag, $"{nameof(Show)} started");
            try
            {
                var currentActivity = CurrentActivity;
                LogService.Debug(Tag, $"{nameof(Show)} currentActivity={currentActivity}");
                if (!(currentActivity?.CanShowDialog() ?? false))
                {
                    return EmptyResult<T>();
                }
                // A tracked tag alone is not enough to wait. The fragment must also still exist,
                // because a tag can stay set after the user closes a dialog without a result.
                if (CurrentDialogTag != null && currentActivity.FindDialog(CurrentDialogTag) != null)
                {
                    // On this path nothing is shown until the caller subscribes. The new dialog is
                    // then shown on the UI scheduler after the old one is gone or the wait gives
                    // up.
                    return WaitForDialogToDissappear(CurrentDialogTag).ObserveOn(ScheduleProvider.UiScheduler).SelectMany(_ => ShowDialogWithResult(dialogFactory));
                }
                // On this path the dialog is shown immediately, even before anyone subscribes.
                return ShowDialogWithResult(dialogFactory);
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(Show)} finished");
            }
        }

        private IObservable<T> ShowDialogWithResult<T>(Func<IDialogWithResult<T>> dialogFactory)
        {
            LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} started");
            try
            {
                IObservable<T> dialogResultStream = null;
                LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} before lock");
                lock (_dialogSync)
                {
                    LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} entered lock");
                    var currentActivity = CurrentActivity;
                    LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} currentActivity={currentActivity}");
                    // The activity is checked again under the lock, because it may have changed
                    // during the wait or since Show checked it.
                    if (!(currentActivity?.CanShowDialog() ?? false))
                    {
                        return EmptyResult<T>();
                    }

                    var dialogWithResult = dialogFactory.Invoke();
                    dialogWithResult.Show(currentActivity);
                    

                    // Each result that passes through a subscription clears the tracked tag, but
                    // only if it still belongs to this dialog. If nobody subscribes, the tag stays
                    // set until HideDialog clears it.
                    dialogResultStream = dialogWithResult.ResultStream
                        .Select(result =>
                        {
                            lock (_dialogSync)
                            {
                                if (CurrentDialogTag == dialogWithResult.DialogTag)
                                {
                                    CurrentDialogTag = null;
                                }
                            }
                            return result;
                        });
                    // The tag is recorded only after Show succeeds. If Show throws, the previous
                    // tag is kept and the exception is rethrown below.
                    CurrentDialogTag = dialogWithResult.DialogTag;
                }
                return dialogResultStream;
            } catch (Exception ex)
            {
                System.Console.WriteLine($"Exception : {ex}");
                throw;
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} left lock");
                LogService.Debug(Tag, $"{nameof(ShowDialogWithResult)} finished");
            }
        }

        private void Show(Func<IDialog> dialogFactory)
        {
            LogService.Debug(Tag, $"{nameof(Show)} started");
            try
            {
                var currentActivity = CurrentActivity;
                LogService.Debug(Tag, $"{nameof(Show)} currentActivity={currentActivity}");
                if (!(currentActivity?.CanShowDialog() ?? false))
                {
                    return;
                }

                if (CurrentDialogTag != null && currentActivity.FindDialog(CurrentDialogTag) != null)
                {
                    // The void path subscribes itself, so the dialog appears after the wait
                    // without any caller involvement.
                    WaitForDialogToDissappear(CurrentDialogTag).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(_ =>
                    {
                        ShowDialog(dialogFactory);
                    });
                }
                else
                {
                    ShowDialog(dialogFactory);
                }
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(Show)} finished");
            }
        }

        private void ShowDialog(Func<IDialog> dialogFactory)
        {
            LogService.Debug(Tag, $"{nameof(ShowDialog)} started");
            try
            {
                LogService.Debug(Tag, $"{nameof(ShowDialog)} before lock");
                lock (_dialogSync)
                {
                    LogService.Debug(Tag, $"{nameof(ShowDialog)} entered lock");
                    var currentChecked = CurrentActivity;
                    // The activity is checked again under the lock, as in ShowDialogWithResult.
                    if (!(currentChecked?.CanShowDialog() ?? false))
                    {
                        return;
                    }
                    // The factory runs even when the progress check below then discards the
                    // dialog.
                    var dialogWithResult = dialogFactory.Invoke();

                    // A progress dialog never replaces a different tracked dialog. For example, if
                    // a message dialog's tag is current, the progress request returns here. If the
                    // progress tag itself is current, the progress dialog is shown again.
                    if (dialogWithResult.DialogTag == "ProgressDialogFragment" && CurrentDialogTag != null && CurrentDialogTag != dialogWithResult.DialogTag)
                    {
                        return;
                    }

                    dialogWithResult.Show(currentChecked);
                    CurrentDialogTag = dialogWithResult.DialogTag;
                }
            }
            finally
            {
                LogService.Debug(Tag, $"{nameof(ShowDialog)} left lock");
                LogService.Debug(Tag, $"{nameof(ShowDialog)} finished");
            }
        }

        private IDialogWithResult<DialogResult> CreateMessageDialog(string content, string positive = null, string negative = null, string title = null)
        {
            return Android.DialogFragments.MessageDialogFragment.NewInstance(content, positive, negative, title);
        }

        /// <summary>
        /// Polls every 100 ms and emits one Unit once the dialog is gone or the retries run out.
        /// With the default of 5, checks run at about 0, 100, 200, 300, 400 and 500 ms, and the
        /// last one emits no matter what. The first check runs at call time. Later checks run on
        /// the timer's thread, which is why callers switch to the UI scheduler afterwards.
        /// </summary>
        private IObservable<Unit> WaitForDialogToDissappear(string tag, int repeat = 5)
        {
            LogService.Debug(Tag, $"{nameof(WaitForDialogToDissappear)} started tag={tag} repeat={repeat}");
            try
            {
                var dialog = CurrentActivity?.FindDialog(tag);
                if (dialog == null || repeat <= 0)
                {
                    return Observable.Return(Unit.Default);
                }
                // A progress dialog found while waiting is dismissed so it does not hold up the
                // next dialog. Other dialogs are only waited on.
                repeat -= 1;
                (dialog as ProgressMaterialDialogFragment)?.Dismiss();
                return Observable.Timer(TimeSpan.FromMilliseconds(100)).SelectMany(_ =>
                {
                    return WaitForDialogToDissappear(tag, repeat);
                });
            }
            finally
            {
                // This marks when the polling observable is built, not when the waiting ends.
                LogService.Debug(Tag, $"{nameof(WaitForDialogToDissappear)} finished");
            }
        }
    }
}
