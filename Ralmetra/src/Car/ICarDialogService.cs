/*
 * Shows a message dialog with one button text, answering through an observable of Unit, and hides
 * it on request.
 */
using System;
using System.Reactive;

namespace Ralmetra.Car
{
    public interface ICarDialogService
    {
        IObservable<Unit> ShowMessageDialog(string text, string buttonText);

        void HideDialog();

    }
}
