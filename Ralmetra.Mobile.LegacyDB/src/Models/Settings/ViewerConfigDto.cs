/*
 * Settable reader-view settings: volume-key paging, system or fixed brightness, mode, orientation,
 * text alignment, title bar, publisher CSS, margins, line spacing, chapter time display and
 * background gradient.
 */
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class ViewerConfigDto
    {
        private int? _topMargin;
        private int? _bottomMargin;
        private int? _leftMargin;
        private int? _rightMargin;   
        private double? _lineSpacing;

        public bool ChangePagesByVolumeControls { get; set; }
        public bool UseSystemBrightness { get; set; }
        /// <summary>
        /// Mode, Orientation and TextAlignment are enums, so each reads as its zero member when
        /// unset.
        /// </summary>
        public ViewerMode Mode { get; set; }
        public ViewerOrientation Orientation { get; set; }
        public ViewerTextAlign TextAlignment { get; set; }
        public bool ShowTitleBar { get; set; }
        public bool UsePublisherCss { get; set; }
        /// <summary>
        /// Brightness and BrightnessNight are nullable, so null can mean no stored level while 0
        /// remains a real value.
        /// </summary>
        public int? Brightness { get; set; }
        public int? BrightnessNight { get; set; }

        public int? TopMargin
        {
            set { _topMargin = value; }
        }
        public int? BottomMargin
        {
            set { _bottomMargin = value; }
        }
        public int? LeftMargin
        {
            set { _leftMargin = value; }
        }
        public int? RightMargin
        {
            set { _rightMargin = value; }
        }
        public double? LineSpacing
        {
            set { _lineSpacing = value; }
        }

        public bool ShowTimeTillChapterEnd { get; set; }
        public bool UseBackgroundGradient { get; set; }
    }
}
