/*
 * Defines the reader view settings interface together with the enums it uses for mode, orientation
 * and text alignment, a grid/list item view enum, and a words-per-page constant. Most optional
 * settings pair a nullable value with a read-only Is...Adjusted or Is...Specified flag, so a
 * setting can be absent rather than forced to a number. The DEFAULT_ constants are read-only and
 * sit next to restoreDefaults.
 */
using System;

namespace Ralmetra.Reader.Db.Configuration
{
    /// <summary>
    /// ICloneable together with isDifferentThan lets a caller copy the settings before editing and
    /// later compare against that copy to see whether anything changed.
    /// </summary>
    public interface IViewerConfig : ICloneable
    {
        double DEFAULT_LINE_SPACING { get; }

        int DEFAULT_MARGINS { get; }

        int DEFAULT_SIDE_MARGINS { get; }

        int TITLE_BAR_HEIGHT { get; }

        /// <summary>
        /// Returns nothing, so it acts on this instance rather than producing a new settings
        /// object.
        /// </summary>
        void restoreDefaults();

        bool isDifferentThan(IViewerConfig copy);

        bool VolumeCtrl { get; set; }

        ViewerMode Mode { get; set; }

        ViewerOrientation Orientation { get; set; }

        ViewerTextAlign Align { get; set; }

        bool ShowTitleBar { get; set; }

        bool UsePublisherCss { get; set; }

        bool IsBrightnessAdjusted { get; }

        bool IsBrightnessNightAdjusted { get; }

        /// <summary>
        /// Nullable brightness values can be unset; IsBrightnessAdjusted and
        /// IsBrightnessNightAdjusted report this separately.
        /// </summary>
        int? Brightness { get; set; }

        int? BrightnessNight { get; set; }

        bool IsTopMarginAdjusted { get; }

        int? TopMargin { get; set; }

        bool IsBottomMarginAdjusted { get; }

        int? BottomMargin { get; set; }

        bool IsLeftMarginAdjusted { get; }

        int? LeftMargin { get; set; }

        bool IsRightMarginAdjusted { get; }

        int? RightMargin { get; set; }

        bool IsScreenSleepTimeAdjusted { get; }

        int? ScreenSleepPeriod { get; set; }

        bool IsLineSpacingAdjusted { get; }

        double? LineSpacing { get; set; }

        bool ShowTimeTillChapterEnd { get; set; }

        bool EinkFullRefresh { get; set; }

        bool UseSystemBrightness { get; set; }

        bool UseBackgroundGradient { get; set; }

        bool OpenLastBookOnAppStart { get; set; }

        bool OneHandPageChange { get; set; }

        bool IsLastBookVersionInfoIdSpecified { get; }

        /// <summary>
        /// Nullable, paired with IsLastBookVersionInfoIdSpecified, so a missing last book is told
        /// apart from a real id.
        /// </summary>
        long? LastBookVersionInfoId { get; set; }
    }

    /// <summary>
    /// GRID and LIST start at 1, so 0 is not a named value here.
    /// </summary>
    public enum ItemViewType
    {
        GRID = 1,
        LIST = 2
    }

    public enum ViewerMode
    {
        DAY,
        NIGHT,
        SEPIA
    }

    public enum ViewerOrientation
    {
        AUTO,
        PORTRAIT,
        LANDSCAPE
    }

    public enum ViewerTextAlign
    {
        JUSTIFY,
        LEFT,
        RIGHT,
        CENTER,
        ORIGINAL
    }

    public static class UnlimitedConsts
    {
        /// <summary>
        /// Declared as a double so division by it gives fractional page counts, for example 450
        /// words / 200.0 = 2.25 pages.
        /// </summary>
        public const double WordsPerRalmetraPage = 200.0;
    }
}
