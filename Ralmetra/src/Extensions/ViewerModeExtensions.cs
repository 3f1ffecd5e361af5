using Microsoft.Maui.Graphics;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Theme;

namespace Ralmetra.Extensions
{
    public static class ViewerModeExtensions
    {
        /// <summary>
        /// The reader's page colour in a mode: white by day, black by night, light sepia; a mode
        /// that follows the app (Classic) takes the page colour of the app's current theme.
        /// </summary>
        public static Color ToViewerBackgroundColor(this ViewerMode mode)
        {
            switch (mode)
            {
                case ViewerMode.Day:
                    return LightColors.ViewerBackground;
                case ViewerMode.Night:
                    return DarkColors.ViewerBackground;
                case ViewerMode.Sepia:
                    return Constants.Colors.SepiaLight;
                default:
                    return Microsoft.Maui.Controls.Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark
                        ? DarkColors.ViewerBackground
                        : LightColors.ViewerBackground;
            }
        }
    }
}
