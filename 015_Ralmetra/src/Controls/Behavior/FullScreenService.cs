using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Microsoft.Maui;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Controls.Behavior;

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

    /// <summary>
    /// The insets an element of the given kind is padded by: the status bar over tool bars, the
    /// bottom navigation bar under bottom bars and the viewer settings, the side insets (a side
    /// navigation bar) beside bars, and the display cutout around content. None without
    /// full-screen support.
    /// </summary>
    public static Thickness GetPadding(FullScreenPaddingKind kind)
    {
        var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();
        if (!screenInfo.HasFullscreenSupport)
            return new Thickness(0);

        var top = kind.HasAny(FullScreenPaddingKind.ToolBar | FullScreenPaddingKind.ViewerToolBar | FullScreenPaddingKind.Viewer);
        var bottom = kind.HasAny(FullScreenPaddingKind.BottomBar | FullScreenPaddingKind.ViewerBottomBar | FullScreenPaddingKind.ViewerSettings | FullScreenPaddingKind.Viewer);
        var sides = top || bottom || kind.HasAny(FullScreenPaddingKind.SideBar);
        var content = kind.HasAny(FullScreenPaddingKind.Content | FullScreenPaddingKind.ViewerContent)
            ? screenInfo.ContentPadding
            : new Thickness(0);

        return new Thickness(
            (sides ? screenInfo.LeftPadding : 0) + content.Left,
            (top ? screenInfo.StatusBarHeightDp : 0) + content.Top,
            (sides ? screenInfo.RightPadding : 0) + content.Right,
            (bottom ? screenInfo.CurrentBottomNavigationBarHeight : 0) + content.Bottom);
    }

    private static bool HasAny(this FullScreenPaddingKind kind, FullScreenPaddingKind flags) => (kind & flags) != 0;
}
