using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// The app draws under the system bars; the full-screen padding behaviors pad their element by the
/// bars' insets. The activities call Refresh once their content is set, and the inset watcher calls
/// RequestRefresh whenever the window insets change: the padding is then worked out again from the
/// screen info.
/// </summary>
public static class FullScreenService
{
    private static int _refreshRequested;

    /// <summary>
    /// Raised by Refresh; every attached padding behavior applies its kind's insets again.
    /// </summary>
    public static event EventHandler Refreshed;

    /// <summary>
    /// Applies the current insets to every attached behavior, on the calling (UI) thread.
    /// </summary>
    public static void Refresh()
    {
        Refreshed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Refreshes on the UI thread; requests made before that refresh runs are served by it.
    /// </summary>
    public static void RequestRefresh()
    {
        if (Interlocked.Exchange(ref _refreshRequested, 1) == 1)
            return;

        Observable.Return(Unit.Default)
            .ObserveOnUI()
            .Subscribe(_ =>
            {
                Interlocked.Exchange(ref _refreshRequested, 0);
                Refresh();
            });
    }
}
