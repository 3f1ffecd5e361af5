/*
 * Flag set of padding targets with one bit per member, so BottomBar | ToolBar is 3; None is 0, and
 * HasFlag(None) is true for any value.
 */
using System;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

[Flags]
public enum FullScreenPaddingKind
{
    None             = 0,
    BottomBar        = 1 << 0,
    ToolBar          = 1 << 1,
    Content          = 1 << 2,
    SideBar          = 1 << 3,
    Viewer           = 1 << 4,
    ViewerContent    = 1 << 5,
    ViewerToolBar    = 1 << 6,
    ViewerBottomBar  = 1 << 7,
    ViewerSettings   = 1 << 8
}
