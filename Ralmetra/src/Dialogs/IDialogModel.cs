/*
 * Source of a dialog's results; T is covariant, so an IDialogModel<string> can be used as an
 * IDialogModel<object>.
 */
using System;
using Microsoft.Maui.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs;

public interface IDialogModel<out T>
{
    IObservable<T> ResultStream { get; }
}
