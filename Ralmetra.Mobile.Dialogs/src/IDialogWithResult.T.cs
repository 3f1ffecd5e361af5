/*
 * Adds a covariant stream of results to a tagged dialog.
 */
using System;

namespace Ralmetra.Mobile.Dialogs
{
	public interface IDialogWithResult<out T> : IDialog
	{
		IObservable<T> ResultStream { get; }
	}
}
