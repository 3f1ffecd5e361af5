/*
 * Sets the background colour of a showcase overlay builder. SetupTheme takes it from the current
 * app theme; SetupViewerTheme picks a fixed light or dark palette by viewer mode. Both throw on a
 * null builder and return the same builder for chaining.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using Xamarin.Forms.Platform.Android;
    using Ralmetra.Mobile.Common.Data;
    using static Ralmetra.Droid.Showcase.ShowCaseView;
    using Ralmetra.Theme;

    #endregion

    public static class ShowCaseBuilderExtensions
    {
        #region Methods

        public static Builder SetupTheme(this Builder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // AppTheme.Current is read at call time, so the colour matches the theme that is
            // active when the builder is configured.
            return builder
               .BackgroundColor(AppTheme.Current.OnBoardingBackgroundColor.ToAndroid());
        }

        public static Builder SetupViewerTheme(this Builder builder, ViewerMode viewerMode)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // Auto uses the light palette, not the current theme. Unlisted modes throw.
            switch (viewerMode)
            {
                case ViewerMode.Auto:
                case ViewerMode.Light:
                    return builder
                        .BackgroundColor(LightColors.OnBoardingBackgroundColor.ToAndroid());
                case ViewerMode.Dark:
                    return builder
                        .BackgroundColor(DarkColors.OnBoardingBackgroundColor.ToAndroid());
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewerMode), viewerMode, "Unsupported ViewerMode");
            }
        }

        #endregion
    }
}
