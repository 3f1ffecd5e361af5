using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// Keeps the screen awake while reading: SetTurnOffAfterTimeout keeps it on and lets it turn
    /// off once the timeout passes with no new call (each call starts the timeout again);
    /// ClearTurnOffAfterTimeout cancels a pending timeout. Each platform says how the screen is
    /// kept on.
    /// </summary>
    public abstract class ViewerScreenManager : IViewerScreenManager
    {
        private readonly SerialDisposable _turnOffTimeout = new SerialDisposable();

        public abstract bool KeepOn { set; }

        public void ClearTurnOffAfterTimeout()
        {
            _turnOffTimeout.Disposable = Disposable.Empty;
        }

        public void SetTurnOffAfterTimeout(TimeSpan timeout)
        {
            KeepOn = true;
            _turnOffTimeout.Disposable = Observable.Timer(timeout).Subscribe(_ => KeepOn = false);
        }
    }
}
