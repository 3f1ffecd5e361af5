/*
 * Snack bar calls: a message alone, with a cancel callback, or with cancel and dismiss callbacks,
 * plus an explicit dismiss.
 */
using System;

namespace Ralmetra.Dialogs;

public interface ISnackBarService
{
    void ShowSnackBar(string message);
    void ShowSnackBar(string message, Action onCancel);
    void ShowSnackBar(string message, Action onCancel, Action onDismiss);
    void DismissSnackBar();
}
