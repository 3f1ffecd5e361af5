using Optional.Unsafe;
using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms.Weaving;
using Realms;
using System.ComponentModel;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored ReaderSettings read and changed through its methods; each change runs in a write transaction.
    /// </summary>
    public interface IReaderSettings : IConfigItem, INotifyPropertyChanged
    {
        int Id { get; }

        int FontSize { get; }

        string FontName { get; }

        bool FontBold { get; }

        bool ChangePagesByVolumeControls { get; }

        int ModeValue { get; }

        ViewerMode Mode { get; }

        bool UseAppTheme { get; }

        int OrientationValue { get; }

        ViewerOrientation Orientation { get; }

        int TextAlignmentValue { get; }

        ViewerTextAlign TextAlignment { get; }

        int BookPositionDisplayModeValue { get; }

        BookPositionDisplayMode BookPositionDisplayMode { get; }

        int ChapterLeftDisplayModeValue { get; }

        ChapterLeftDisplayMode ChapterLeftDisplayMode { get; }

        bool ShowTitleBar { get; }

        bool UsePublisherCss { get; }

        int? BrightnessValue { get; }

        Option<int> Brightness { get; }

        int? BrightnessNightValue { get; }

        Option<int> BrightnessNight { get; }

        double Margins { get; }

        double? LineSpacingValue { get; }

        Option<double> LineSpacing { get; }

        bool UseSystemBrightness { get; }

        bool UseBackgroundGradient { get; }

        bool UsePageAnimation { get; }

        double FontScale { get; }

        bool CanIncreaseFontSize { get; }

        bool CanDecreaseFontSize { get; }

        bool UseHyphenation { get; }

        string NewQuoteColor { get; }

        void UpdateUsePageAnimation(bool pageAnimation);

        void UpdateReaderVolumeSetting(bool newValue);

        bool ShowTwoColumnsInLandscape { get; }

        void UpdateShowTwoColumnsInLandscape(bool state);

        void SwitchPositionDisplayMode();

        void SwitchChapterLeftDisplayMode();

        void UpdateUseHyphenation(bool useHyphenation);

        void SaveUseSystemBrightness(bool state);

        void UpdateBrightness(int brightness);

        void DecreaseFontSize();

        void IncreaseFontSize();

        void UpdateViewerMode(ViewerMode currentMode);

        void UpdateUseAppTheme(bool useAppTheme);

        void UpdateFont(string fontName);

        void UpdateBookPositionDisplayMode(BookPositionDisplayMode bookPositionDisplayMode);

        void UpdateChapterLeftDisplayMode(ChapterLeftDisplayMode chapterLeftDisplayMode);

        void UpdateMargins(double margins);

        void UpdateLineSpacing(Option<double> lineSpacing);

        void UpdateTextAlignment(ViewerTextAlign textAlignment);

        void UpdateNewQuoteColor(string color);
    }
}
