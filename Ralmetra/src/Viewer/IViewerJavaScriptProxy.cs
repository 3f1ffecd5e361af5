/*
 * Exposes the JavaScript proxy's evaluation stream as an observable sequence of strings.
 */
using System;

namespace Ralmetra.Viewer
{
    public interface IViewerJavaScriptProxy
    {
        IObservable<string> EvalStream { get; }
    }
}
