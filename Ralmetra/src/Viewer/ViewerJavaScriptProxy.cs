using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The scripts the reader's view model wants run in the page's web view, in the order given.
    /// </summary>
    public class ViewerJavaScriptProxy : IViewerJavaScriptProxy
    {
        private readonly ISubject<string> _evalStream = new Subject<string>();

        public IObservable<string> EvalStream => _evalStream.AsObservable();

        public void Eval(string script)
        {
            if (script == null) throw new ArgumentNullException(nameof(script));

            _evalStream.OnNext(script);
        }
    }
}
