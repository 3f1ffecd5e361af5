/*
 * Stores the reader's display and behaviour settings as one Realm record whose primary key starts
 * as ReaderSettingsId. Each persisted property has two modes. Once the object is managed, it reads
 * and writes the Realm column. Before that, it uses a private backing field that holds the default
 * and raises its own change notification. Enum settings are stored as int columns with typed
 * read-only views, and OnPropertyChanged forwards each column's notification to its view. Most
 * Update methods publish an analytics event comparing the current and requested value, then assign
 * inside Write. The nested RealmHelper builds instances, copies backing fields into a managed
 * instance and reports the key.
 */
using Optional;
using Optional.Unsafe;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The Woven attribute ties this type to the nested RealmHelper, which creates instances,
    /// copies unmanaged field values into a managed object and supplies the primary key.
    /// </summary>
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    class ReaderSettings : RealmObject, IReaderSettings, IImportReaderSettings
    {
        #region constants
        /// <summary>
        /// These bounds are read only by CanIncreaseFontSize and CanDecreaseFontSize; nothing in
        /// this class clamps FontSize itself.
        /// </summary>
        private const int MinFontSize = 6;
        private const int MaxFontSize = 40;

        /// <summary>
        /// Besides being the initial and restored size, DefaultFontSize is the divisor of
        /// FontScale, so it corresponds to a scale of 100.
        /// </summary>
        private const int DefaultFontSize = 14;
        private const double DefaultLineSpacing = 1.4;
        private const string DefaultFontName = "Droid Serif";
        /// <summary>
        /// default is the enum's zero value, which is also what the zero-initialised _textAlign
        /// field holds.
        /// </summary>
        private const ViewerTextAlign DefaultTextAlign = default;
        private const ViewerMode DefaultViewerMode = ViewerMode.Day;
        private const ViewerOrientation DefaultOrientation = ViewerOrientation.System;
        private const bool DefaultShowTitleBar = true;
        private const bool DefaultUsePublisherCss = true;
        private const bool DefaultUseBackgroundGradient = true;
        private const bool DefaultPageAnimation = true;
        private const bool DefaultUseSystemBrightness = true;
        private const bool DefaultUseAppTheme = true;
        private const string DefaultNewQuoteColor = "#02A276";
        private const BookPositionDisplayMode DefaultBookPositionDisplayMode = BookPositionDisplayMode.Pages;
        private const ChapterLeftDisplayMode DefaultChapterLeftDisplayMode = ChapterLeftDisplayMode.ChapterPercentsCount;
        private const double DefaultMargins = 5;

        /// <summary>
        /// Used as the initial value of _id, so a freshly constructed object always carries this
        /// key until Id is set to something else.
        /// </summary>
        public const int ReaderSettingsId = 1;
        #endregion constants

        /// <summary>
        /// Backing fields serve only while the object is unmanaged. Their initialisers are the
        /// values a new object starts with and the values CopyToRealm later pushes into the managed
        /// row. _mode, _orientation and _chapterLeftDisplayMode start at zero rather than at the
        /// Default constants that RestoreDefault applies.
        /// </summary>
        private int _id = ReaderSettingsId;
        private int _fontSize = DefaultFontSize;
        private string _fontName = DefaultFontName;
        private bool _fontBold;
        private bool _changePagesByVolumeControls;
        private int _mode;
        private bool _useAppTheme = DefaultUseAppTheme;
        private int _orientation;
        private int _textAlign;
        private int _bookPositionDisplayMode = (int) DefaultBookPositionDisplayMode;
        private int _chapterLeftDisplayMode;
        private bool _showTitleBar = DefaultShowTitleBar;
        private bool _usePublisherCss = DefaultUsePublisherCss;
        /// <summary>
        /// Null here means no brightness has been stored; Brightness then reports None.
        /// </summary>
        private int? _brightness;
        private int? _brightnessNight;
        private double _margins = DefaultMargins;
        /// <summary>
        /// Nullable so that a line spacing can be cleared; UpdateLineSpacing with None stores null
        /// here.
        /// </summary>
        private double? _lineSpacing = DefaultLineSpacing;
        private bool _useSystemBrightness = DefaultUseSystemBrightness;
        private bool _useBackgroundGradient = DefaultUseBackgroundGradient;
        private bool _usePageAnimation = DefaultPageAnimation;
        private bool _useHyphenation;
        private string _newQuoteColor = DefaultNewQuoteColor;
        private bool _showTwoColumnsInLandscape;
		
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int Id
        {
            // When managed, the value comes from the Realm column via GetValue and is unboxed with
            // a cast; otherwise the backing field is returned.
            get => IsManaged ? (int) this.GetValue(nameof(Id)) : _id;
            set
            {
                if (IsManaged)
                {
                    // The key column is written with SetValueUnique rather than SetValue, as it is
                    // the property marked PrimaryKey.
                    this.SetValueUnique(nameof(Id), value);
                }
                else
                {
                    // Only the unmanaged branch raises the notification explicitly. The managed
                    // branch writes the column and raises nothing here.
                    _id = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// DoNotNotify stops PropertyChanged weaving from adding its own notification to this
        /// setter, since the unmanaged branch already calls RaisePropertyChanged. The same pattern
        /// repeats for every persisted property below.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int FontSize
        {
            get => IsManaged ? (int) this.GetValue(nameof(FontSize)) : _fontSize;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(FontSize), value);
                }
                else
                {
                    _fontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Required marks FontName as a non-nullable column, and CopyToRealm copies it
        /// unconditionally instead of testing it against default.
        /// </summary>
        [DoNotNotify]
        [Required]
        [Preserve]
        [WovenProperty]
        public string FontName
        {
            get => IsManaged ? (string) this.GetValue(nameof(FontName)) : _fontName;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(FontName), value);
                }
                else
                {
                    _fontName = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool FontBold
        {
            get => IsManaged ? (bool) this.GetValue(nameof(FontBold)) : _fontBold;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(FontBold), value);
                }
                else
                {
                    _fontBold = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool ChangePagesByVolumeControls
        {
            get => IsManaged ? (bool) this.GetValue(nameof(ChangePagesByVolumeControls)) : _changePagesByVolumeControls;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(ChangePagesByVolumeControls), value);
                }
                else
                {
                    _changePagesByVolumeControls = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored as an int column; Mode is the typed view over it. Code that changes the mode
        /// assigns this property.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int ModeValue
        {
            get => IsManaged ? (int) this.GetValue(nameof(ModeValue)) : _mode;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(ModeValue), value);
                }
                else
                {
                    _mode = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The cast is unchecked, so an int that matches no named ViewerMode still yields a
        /// ViewerMode value rather than an error.
        /// </summary>
        public ViewerMode Mode => (ViewerMode) this.ModeValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UseAppTheme
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UseAppTheme)) : _useAppTheme;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UseAppTheme), value);
                }
                else
                {
                    _useAppTheme = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int OrientationValue
        {
            get => IsManaged ? (int) this.GetValue(nameof(OrientationValue)) : _orientation;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(OrientationValue), value);
                }
                else
                {
                    _orientation = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only typed view over OrientationValue; OnPropertyChanged re-raises Orientation
        /// whenever the int column changes.
        /// </summary>
        public ViewerOrientation Orientation => (ViewerOrientation) this.OrientationValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int TextAlignmentValue
        {
            get => IsManaged ? (int) this.GetValue(nameof(TextAlignmentValue)) : _textAlign;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(TextAlignmentValue), value);
                }
                else
                {
                    _textAlign = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only typed view over TextAlignmentValue, kept in step by OnPropertyChanged.
        /// </summary>
        public ViewerTextAlign TextAlignment => (ViewerTextAlign) this.TextAlignmentValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int BookPositionDisplayModeValue
        {
            get => IsManaged ? (int) this.GetValue(nameof(BookPositionDisplayModeValue)) : _bookPositionDisplayMode;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(BookPositionDisplayModeValue), value);
                }
                else
                {
                    _bookPositionDisplayMode = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only typed view; SwitchPositionDisplayMode and UpdateBookPositionDisplayMode read
        /// it and then write the int column.
        /// </summary>
        public BookPositionDisplayMode BookPositionDisplayMode => (BookPositionDisplayMode) this.BookPositionDisplayModeValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int ChapterLeftDisplayModeValue
        {
            get => IsManaged ? (int) this.GetValue(nameof(ChapterLeftDisplayModeValue)) : _chapterLeftDisplayMode;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(ChapterLeftDisplayModeValue), value);
                }
                else
                {
                    _chapterLeftDisplayMode = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only typed view; SwitchChapterLeftDisplayMode switches on it inside the write.
        /// </summary>
        public ChapterLeftDisplayMode ChapterLeftDisplayMode => (ChapterLeftDisplayMode) this.ChapterLeftDisplayModeValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool ShowTitleBar
        {
            get => IsManaged ? (bool) this.GetValue(nameof(ShowTitleBar)) : _showTitleBar;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(ShowTitleBar), value);
                }
                else
                {
                    _showTitleBar = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UsePublisherCss
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UsePublisherCss)) : _usePublisherCss;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UsePublisherCss), value);
                }
                else
                {
                    _usePublisherCss = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The managed getter casts to int? so a null column comes back as null instead of failing
        /// to unbox.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int? BrightnessValue
        {
            get => IsManaged ? (int?) this.GetValue(nameof(BrightnessValue)) : _brightness;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(BrightnessValue), value);
                }
                else
                {
                    _brightness = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// ToOption turns null into None and any stored number into Some, so 0 is still reported as
        /// Some(0).
        /// </summary>
        public Option<int> Brightness => BrightnessValue.ToOption();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int? BrightnessNightValue
        {
            get => IsManaged ? (int?) this.GetValue(nameof(BrightnessNightValue)) : _brightnessNight;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(BrightnessNightValue), value);
                }
                else
                {
                    _brightnessNight = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same conversion for the night value. No Update method in this class writes it; only
        /// ImportLegacyViewerSettings and RestoreDefault do.
        /// </summary>
        public Option<int> BrightnessNight => BrightnessNightValue.ToOption();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public double Margins
        {
            get => IsManaged ? (double) this.GetValue(nameof(Margins)) : _margins;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(Margins), value);
                }
                else
                {
                    _margins = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Preserve]
        [WovenProperty]
        [DoNotNotify] public double? LineSpacingValue
        {
            // Cast to double? so a null column is returned as null, which LineSpacing then reports
            // as None.
            get => IsManaged ? (double?) this.GetValue(nameof(LineSpacingValue)) : _lineSpacing;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(LineSpacingValue), value);
                }
                else
                {
                    _lineSpacing = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Initially Some(1.4) from DefaultLineSpacing; becomes None only if null is stored.
        /// </summary>
        public Option<double> LineSpacing => LineSpacingValue.ToOption();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UseSystemBrightness
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UseSystemBrightness)) : _useSystemBrightness;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UseSystemBrightness), value);
                }
                else
                {
                    _useSystemBrightness = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UseBackgroundGradient
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UseBackgroundGradient)) : _useBackgroundGradient;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UseBackgroundGradient), value);
                }
                else
                {
                    _useBackgroundGradient = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UsePageAnimation
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UsePageAnimation)) : _usePageAnimation;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UsePageAnimation), value);
                }
                else
                {
                    _usePageAnimation = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Expresses FontSize as a percentage of DefaultFontSize. For example, 21 / 14.0 * 100 =
        /// 150, and 6 / 14.0 * 100 ≈ 42.86. The cast to double avoids integer division, which would
        /// give 100 for any size from 14 to 27.
        /// </summary>
        public double FontScale => FontSize / (double) DefaultFontSize * 100;

        /// <summary>
        /// True while one more IncreaseFontSize step would stay within MaxFontSize. At 39 this is
        /// true and the next step gives 40, after which it is false.
        /// </summary>
        public bool CanIncreaseFontSize => FontSize < MaxFontSize;

        /// <summary>
        /// True while FontSize is above 6, so a DecreaseFontSize step never goes below 6 when
        /// callers check this first.
        /// </summary>
        public bool CanDecreaseFontSize => FontSize > MinFontSize;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool UseHyphenation
        {
            get => IsManaged ? (bool) this.GetValue(nameof(UseHyphenation)) : _useHyphenation;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(UseHyphenation), value);
                }
                else
                {
                    _useHyphenation = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string NewQuoteColor
        {
            // Starts as DefaultNewQuoteColor. UpdateNewQuoteColor writes the given string without
            // checking its format.
            get => IsManaged ? (string) this.GetValue(nameof(NewQuoteColor)) : _newQuoteColor;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(NewQuoteColor), value);
                }
                else
                {
                    _newQuoteColor = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Also reached from RealmHelper.CreateInstance, so every instance, including ones Realm
        /// materialises, resolves IPlatformInfo from the IoC container here. The container must be
        /// set up before any ReaderSettings is created.
        /// </summary>
        [Preserve]
        public ReaderSettings()
        {
            var platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
            // Volume-key paging starts on for Android and off for every other OS, overriding the
            // false field default. Setting these properties here goes through the unmanaged
            // branch, so it only changes backing fields.
            ChangePagesByVolumeControls = platformInfo.Os == OsType.Android;
            // Hyphenation defaults come from the platform rather than from a constant.
            UseHyphenation = platformInfo.ShouldUseHyphenation();
        }

        /// <summary>
        /// All Update methods share this pattern. The analytics event is published first, while the
        /// property still returns the old value, then the new value is assigned inside Write.
        /// </summary>
        public void UpdateUsePageAnimation(bool pageAnimation)
        {
            // Passes old and new values so PublishOnChange can compare them. Calling it after the
            // write would compare the new value with itself.
            AnalyticsEvents.ViewerSettingChanged<bool>.PublishOnChange(
                nameof(UsePageAnimation),
                UsePageAnimation,
                pageAnimation);

            // The assignment runs inside Write, where a managed object's setter stores the value
            // through SetValue.
            this.Write(() => UsePageAnimation = pageAnimation);
        }

        public void UpdateReaderVolumeSetting(bool newValue)
        {
            AnalyticsEvents.ViewerSettingChanged<bool>.PublishOnChange(
                nameof(ChangePagesByVolumeControls),
                ChangePagesByVolumeControls,
                newValue);

            // Stores the user's choice, replacing the OS-based value set by the constructor.
            this.Write(() => ChangePagesByVolumeControls = newValue);
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool ShowTwoColumnsInLandscape
        {
            get => IsManaged ? (bool) this.GetValue(nameof(ShowTwoColumnsInLandscape)) : _showTwoColumnsInLandscape;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(ShowTwoColumnsInLandscape), value);
                }
                else
                {
                    _showTwoColumnsInLandscape = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void UpdateShowTwoColumnsInLandscape(bool state)
        {
            // Unlike most Update methods, this one publishes no analytics event.
            this.Write(() => ShowTwoColumnsInLandscape = state);
        }

        public void SwitchPositionDisplayMode()
        {
            // Toggles between Pages and Chapters; any other stored value falls back to Pages. For
            // example, stored Pages becomes Chapters, and stored Chapters becomes Pages. The
            // current value is read inside the write delegate, and no analytics event is
            // published.
            this.Write(() => BookPositionDisplayModeValue = (int) (BookPositionDisplayMode switch
            {
                BookPositionDisplayMode.Chapters => BookPositionDisplayMode.Pages,
                BookPositionDisplayMode.Pages => BookPositionDisplayMode.Chapters,
                _ => BookPositionDisplayMode.Pages
            })
            );
        }
		
        public void SwitchChapterLeftDisplayMode()
        {
            // Toggles between ChapterPercentsCount and BookPercentsCount. Any other stored value,
            // including an int that matches no named member, is reset to ChapterPercentsCount. No
            // analytics event is published.
            this.Write(() =>
            {
                switch (ChapterLeftDisplayMode)
                {
                    case ChapterLeftDisplayMode.ChapterPercentsCount:
                        ChapterLeftDisplayModeValue = (int) ChapterLeftDisplayMode.BookPercentsCount;
                        break;
                    case ChapterLeftDisplayMode.BookPercentsCount:
                        ChapterLeftDisplayModeValue = (int) ChapterLeftDisplayMode.ChapterPercentsCount;
                        break;
                    default:
                        ChapterLeftDisplayModeValue = (int) ChapterLeftDisplayMode.ChapterPercentsCount;
                        break;
                }
            });
        }

        public void UpdateUseHyphenation(bool useHyphenation)
        {
            AnalyticsEvents.ViewerSettingChanged<bool>.PublishOnChange(
                nameof(UseHyphenation),
                UseHyphenation,
                useHyphenation);

            this.Write(() => UseHyphenation = useHyphenation);
        }

        public void SaveUseSystemBrightness(bool state)
        {
            AnalyticsEvents.ViewerSettingChanged<bool>.PublishOnChange(
                nameof(UseSystemBrightness),
                UseSystemBrightness,
                state);

            this.Write(() => UseSystemBrightness = state);
        }

        public void UpdateBrightness(int brightness)
        {
            // The comparison is between Options: when nothing is stored yet, Brightness is None
            // and the new value is Some(brightness).
            AnalyticsEvents.ViewerSettingChanged<Option<int>>.PublishOnChange(
                nameof(Brightness),
                Brightness,
                Option.Some(brightness));

            // The int converts implicitly to int?, so this method can only set a brightness, never
            // clear it; clearing happens in RestoreDefault.
            this.Write(() => BrightnessValue = brightness);
        }

        /// <summary>
        /// Subtracts one from the current FontSize inside a single write. No bound is checked here;
        /// callers are expected to consult CanDecreaseFontSize, which stops at 6.
        /// </summary>
        public void DecreaseFontSize()
        {
            this.Write(() =>
            {
                --FontSize;
            });
        }

        /// <summary>
        /// Adds one to the current FontSize inside a single write. It relies on CanIncreaseFontSize
        /// for the limit of 40, which is not enforced here.
        /// </summary>
        public void IncreaseFontSize()
        {
            this.Write(() =>
            {
                ++FontSize;
            });
        }

        public void UpdateViewerMode(ViewerMode currentMode)
        {
            // The event is named after the typed Mode view, but the value written is the int
            // ModeValue column.
            AnalyticsEvents.ViewerSettingChanged<ViewerMode>.PublishOnChange(
                nameof(Mode),
                Mode,
                currentMode);

            this.Write(() => ModeValue = (int) currentMode);
        }

        public void UpdateUseAppTheme(bool useAppTheme)
        {
            AnalyticsEvents.ViewerSettingChanged<bool>.PublishOnChange(
                nameof(UseAppTheme),
                UseAppTheme,
                useAppTheme);

            this.Write(() => UseAppTheme = useAppTheme);
        }

        public void UpdateFont(string fontName)
        {
            AnalyticsEvents.ViewerSettingChanged<string>.PublishOnChange(
                nameof(FontName),
                FontName,
                fontName);

            // Stores the name as given. A null name would conflict with the Required column, so
            // callers should pass a non-null string.
            this.Write(() => FontName = fontName);
        }

        public void UpdateBookPositionDisplayMode(BookPositionDisplayMode bookPositionDisplayMode)
        {
            // The event carries the enum values, while the write stores the cast int.
            AnalyticsEvents.ViewerSettingChanged<BookPositionDisplayMode>.PublishOnChange(
                nameof(BookPositionDisplayMode),
                BookPositionDisplayMode,
                bookPositionDisplayMode);

            this.Write(() => BookPositionDisplayModeValue = (int) bookPositionDisplayMode);
        }

        public void UpdateChapterLeftDisplayMode(ChapterLeftDisplayMode chapterLeftDisplayMode)
        {
            AnalyticsEvents.ViewerSettingChanged<ChapterLeftDisplayMode>.PublishOnChange(
                nameof(ChapterLeftDisplayMode),
                ChapterLeftDisplayMode,
                chapterLeftDisplayMode);

            this.Write(() => ChapterLeftDisplayModeValue = (int) chapterLeftDisplayMode);
        }

        public void UpdateMargins(double margins)
        {
            AnalyticsEvents.ViewerSettingChanged<double>.PublishOnChange(
                nameof(Margins),
                Margins,
                margins);

            this.Write(() => Margins = margins);
        }

        /// <summary>
        /// Takes an Option so the line spacing can be set to a value or cleared with None.
        /// </summary>
        public void UpdateLineSpacing(Option<double> lineSpacing)
        {
            AnalyticsEvents.ViewerSettingChanged<Option<double>>.PublishOnChange(
                nameof(LineSpacing),
                LineSpacing,
                lineSpacing);

            // ToNullable maps None to null and Some(x) to x. For example, Some(1.6) stores 1.6,
            // and None stores null, after which LineSpacing reads None.
            this.Write(() => LineSpacingValue = lineSpacing.ToNullable());
        }

        public void UpdateTextAlignment(ViewerTextAlign textAlignment)
        {
            AnalyticsEvents.ViewerSettingChanged<ViewerTextAlign>.PublishOnChange(
                nameof(TextAlignment),
                TextAlignment,
                textAlignment);

            this.Write(() => TextAlignmentValue = (int) textAlignment);
        }

        public void UpdateNewQuoteColor(string color)
        {
            // Writes the colour string as given, with no analytics event and no format check.
            this.Write(() => NewQuoteColor = color);
        }

        /// <summary>
        /// Keeps the typed views in step with their int or nullable columns. A change reported for
        /// a stored column also raises the matching view, so bindings to Mode, Brightness,
        /// LineSpacing and the others refresh.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base notification for the stored property is raised first, then the derived one.
            // Properties without a view fall through the switch unchanged.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ModeValue):
                    // Mode has no setter of its own, so this is the only way its listeners learn
                    // of a change.
                    RaisePropertyChanged(nameof(Mode));
                    break;
                case nameof(OrientationValue):
                    RaisePropertyChanged(nameof(Orientation));
                    break;
                case nameof(TextAlignmentValue):
                    RaisePropertyChanged(nameof(TextAlignment));
                    break;
                case nameof(BrightnessValue):
                    RaisePropertyChanged(nameof(Brightness));
                    break;
                case nameof(BrightnessNightValue):
                    RaisePropertyChanged(nameof(BrightnessNight));
                    break;
                case nameof(LineSpacingValue):
                    RaisePropertyChanged(nameof(LineSpacing));
                    break;
                case nameof(BookPositionDisplayModeValue):
                    RaisePropertyChanged(nameof(BookPositionDisplayMode));
                    break;
                case nameof(ChapterLeftDisplayModeValue):
                    RaisePropertyChanged(nameof(ChapterLeftDisplayMode));
                    break;
            }
        }

        /// <summary>
        /// Copies the font settings from a legacy GUI record inside one write; other settings are
        /// left as they are.
        /// </summary>
        public void ImportLegacyGuiData(GuiDto gui)
        {
            this.Write(() =>
            {
                FontBold = gui.FontBold;
                FontName = gui.FontName;
                FontSize = gui.FontSize;
            });
        }

        /// <summary>
        /// Copies the legacy viewer configuration in one write. Book position mode, margins, line
        /// spacing, page animation, hyphenation, app theme and quote colour are not part of this
        /// import and keep their current values.
        /// </summary>
        public void ImportLegacyViewerSettings(ViewerConfigDto dto)
        {
            this.Write(() =>
            {
                // The legacy justify value is rewritten to the current Justify before it is
                // stored. Note that this changes the passed-in dto itself, not only the stored
                // setting.
                if (dto.TextAlignment == ViewerTextAlign.LegacyJustify)
                {
                    dto.TextAlignment = ViewerTextAlign.Justify;
                }

                ChangePagesByVolumeControls = dto.ChangePagesByVolumeControls;
                ModeValue = (int) dto.Mode;
                OrientationValue = (int) dto.Orientation;
                TextAlignmentValue = (int) dto.TextAlignment;
                ShowTitleBar = dto.ShowTitleBar;
                UsePublisherCss = dto.UsePublisherCss;
                BrightnessValue = dto.Brightness;
                BrightnessNightValue = dto.BrightnessNight;
                // The legacy flag maps onto the two-way display mode: true becomes
                // BookPercentsCount, and false becomes ChapterPercentsCount.
                ChapterLeftDisplayModeValue = dto.ShowTimeTillChapterEnd 
                    ? (int) ChapterLeftDisplayMode.BookPercentsCount 
                    : (int) ChapterLeftDisplayMode.ChapterPercentsCount;
                UseSystemBrightness = dto.UseSystemBrightness;
                UseBackgroundGradient = dto.UseBackgroundGradient;
            });
        }

        /// <summary>
        /// Convenience overload that resolves IPlatformInfo from the container; the other overload
        /// lets a caller pass its own.
        /// </summary>
        public void RestoreDefault()
        {
            var platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
            RestoreDefault(platformInfo);
        }

        /// <summary>
        /// Resets every setting that has a Default constant, in one write. LineSpacingValue and
        /// ShowTwoColumnsInLandscape are not touched and keep their current values.
        /// </summary>
        public void RestoreDefault(IPlatformInfo platformInfo)
        {
            this.Write(() =>
            {
                FontBold = false;
                FontName = DefaultFontName;
                FontSize = DefaultFontSize;
                // Restored from CanChangePagesByVolumeControls, whereas the constructor derives
                // the initial value from whether the OS is Android.
                ChangePagesByVolumeControls = platformInfo.CanChangePagesByVolumeControls;
                ModeValue = (int) DefaultViewerMode;
                OrientationValue = (int) DefaultOrientation;
                TextAlignmentValue = (int) DefaultTextAlign;
                ShowTitleBar = DefaultShowTitleBar;
                UsePublisherCss = DefaultUsePublisherCss;
                // Both brightness values are cleared to null, so Brightness and BrightnessNight
                // report None afterwards.
                BrightnessValue = null;
                BrightnessNightValue = null;
                BookPositionDisplayModeValue = (int) DefaultBookPositionDisplayMode;
                ChapterLeftDisplayModeValue = (int) DefaultChapterLeftDisplayMode;
                UseSystemBrightness = DefaultUseSystemBrightness;
                UseBackgroundGradient = DefaultUseBackgroundGradient;
                UsePageAnimation = DefaultPageAnimation;
                Margins = DefaultMargins;
                // Hyphenation is reset from the platform, matching the constructor.
                UseHyphenation = platformInfo.ShouldUseHyphenation();
                UseAppTheme = DefaultUseAppTheme;
                NewQuoteColor = DefaultNewQuoteColor;
            });
        }

        /// <summary>
        /// The helper named by the Woven attribute on ReaderSettings. Realm calls it to create
        /// instances, to copy an unmanaged object's data into storage and to read its key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public IRealmObjectBase CreateInstance()
            {
                // Goes through the public constructor, so the IoC lookup and the platform-based
                // defaults run for every instance created here.
                return new ReaderSettings();
            }

            public ManagedAccessor CreateAccessor()
            {
                // Returns null; no accessor object is supplied by this helper.
                return null;
            }

            /// <summary>
            /// Reads each private backing field and assigns it through the public property. Once
            /// the instance is managed, each assignment goes to SetValue. When skipDefaults is
            /// true, a field equal to its type's default (0, false or null) is not written.
            /// FontName, both brightness values and LineSpacingValue are always written. Id is not
            /// copied here.
            /// </summary>
            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (ReaderSettings) instance;
                {
                    // With skipDefaults true, a FontSize of 0 would be skipped, while the usual 14
                    // is written. With skipDefaults false, every such field is written whatever
                    // its value.
                    var value = typedInstance._fontSize;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.FontSize = value;
                    }
                }

                {
                    // Copied without the default test because the column is Required.
                    var value = typedInstance._fontName;
                    typedInstance.FontName = value;
                }

                {
                    var value = typedInstance._fontBold;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.FontBold = value;
                    }
                }

                {
                    var value = typedInstance._changePagesByVolumeControls;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.ChangePagesByVolumeControls = value;
                    }
                }

                {
                    // With skipDefaults true, a mode of 0 is not written, so the column keeps
                    // whatever it already had.
                    var value = typedInstance._mode;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.ModeValue = value;
                    }
                }

                {
                    var value = typedInstance._useAppTheme;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UseAppTheme = value;
                    }
                }

                {
                    var value = typedInstance._orientation;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.OrientationValue = value;
                    }
                }

                {
                    var value = typedInstance._textAlign;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.TextAlignmentValue = value;
                    }
                }

                {
                    var value = typedInstance._bookPositionDisplayMode;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.BookPositionDisplayModeValue = value;
                    }
                }

                {
                    var value = typedInstance._chapterLeftDisplayMode;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.ChapterLeftDisplayModeValue = value;
                    }
                }

                {
                    var value = typedInstance._showTitleBar;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.ShowTitleBar = value;
                    }
                }

                {
                    var value = typedInstance._usePublisherCss;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UsePublisherCss = value;
                    }
                }

                {
                    // Nullable values are always copied, so a null brightness is written as null
                    // and never skipped.
                    var value = typedInstance._brightness;
                    typedInstance.BrightnessValue = value;
                }

                {
                    var value = typedInstance._brightnessNight;
                    typedInstance.BrightnessNightValue = value;
                }

                {
                    var value = typedInstance._margins;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.Margins = value;
                    }
                }

                {
                    // Always copied; the initial 1.4 or a cleared null is stored as is.
                    var value = typedInstance._lineSpacing;
                    typedInstance.LineSpacingValue = value;
                }

                {
                    var value = typedInstance._useSystemBrightness;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UseSystemBrightness = value;
                    }
                }

                {
                    var value = typedInstance._useBackgroundGradient;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UseBackgroundGradient = value;
                    }
                }

                {
                    var value = typedInstance._usePageAnimation;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UsePageAnimation = value;
                    }
                }

                {
                    var value = typedInstance._useHyphenation;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.UseHyphenation = value;
                    }
                }

                {
                    // For a string, default is null, so with skipDefaults true only a non-null
                    // colour is written.
                    var value = typedInstance._newQuoteColor;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.NewQuoteColor = value;
                    }
                }

                {
                    // A false value is skipped when skipDefaults is true, just like the other bool
                    // fields.
                    var value = typedInstance._showTwoColumnsInLandscape;
                    if (!skipDefaults || value != default)
                    {
                        typedInstance.ShowTwoColumnsInLandscape = value;
                    }
                }
            }

            /// <summary>
            /// Always succeeds and reports the Id property, which returns the stored key when
            /// managed or _id (initially ReaderSettingsId) when not.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var typedInstance = (ReaderSettings) instance;
                {
                    var primaryKeyValue = typedInstance.Id;
                    value = primaryKeyValue;
                    return true;
                }
            }
        }
    }
}
