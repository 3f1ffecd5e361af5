/*
 * Defines the icon styles a widget can use: no icon, light, or dark.
 */
using Xwt;
using Xwt.Backends;

namespace Ralmetra.Kindle.Common.Widgets
{
    public enum IconType
    {
        None,
        Light,
        Dark
    }
}
