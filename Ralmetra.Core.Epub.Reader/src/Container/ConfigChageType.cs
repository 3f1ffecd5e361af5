/*
 * Bit-flag set of display settings that changed; members combine with |, e.g. Font | Colors is 16
 * + 128 = 144.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    [Flags]
    public enum ConfigChageType
    {
        None = 0,
        ScreenSize = 1 << 0,
        TopBottomMargins = 1 << 1,
        SideMargins = 1 << 2,
        NightMode = 1 << 3,
        Font = 1 << 4,
        Align = 1 << 5,
        LineSpacing = 1 << 6,
        Colors = 1 << 7,
    }
}
