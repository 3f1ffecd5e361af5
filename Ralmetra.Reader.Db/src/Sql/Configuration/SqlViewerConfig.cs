/*
 * Keeps the reader's viewer settings as key/value text rows in a ViewerConfig table and exposes
 * each one as a typed property with a lazily filled cache. CreateCommand builds the table and
 * FillCommand seeds the starting rows, while the three query-format overrides give the base
 * settings class its SQL. Each getter reads its key through getProperty only while its nullable
 * backing field is empty, then parses and caches the result; each setter writes through
 * updateProperty first and only then updates the cache. Optional numeric settings pair a value
 * field with an "adjusted" flag, both filled by one read in the check helpers, so a stored NULL or
 * empty string reads back as null. isDifferentThan and Clone work from these cached fields.
 */
using System;
using System.Globalization;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    /// <summary>
    /// For the required settings, a null backing field means "not read from the table yet", not "no
    /// value"; once filled it is never re-read by this instance.
    /// </summary>
    internal class SqlViewerConfig : ASqlSettingsDb, IViewerConfig, ICloneable
    {
        #region Keys

        /// <summary>
        /// Each key string is matched against the key column by equality in the query formats
        /// below, so it must equal the literal used for the same setting in FillCommand character
        /// for character, or the getter will look up a row that was never seeded.
        /// </summary>
        private const String VIEWER_KEY_CHAPTER_TIME = "chpt_time";
        private const String VIEWER_KEY_VOLUME_CTRL = "volume_ctrl";
        private const String VIEWER_KEY_MODE = "mode";
        private const String VIEWER_KEY_SCREEN = "screen";
        private const String VIEWER_KEY_BRIGHTNESS = "brightness";
        private const String VIEWER_KEY_BRIGHTNESS_NIGHT = "brightness-night";
        private const string VIEWER_KEY_MARGIN_TOP = "margin-top";
        private const string VIEWER_KEY_MARGIN_BOTTOM = "margin-bottom";
        private const string VIEWER_KEY_MARGIN_LEFT = "margin-left";
        private const string VIEWER_KEY_MARGIN_RIGHT = "margin-right";
        private const string VIEWER_KEY_ALIGN = "align";
        private const string VIEWER_KEY_TITLE_BAR = "title-bar";
        private const string VIEWER_KEY_LINE_SPACING = "line-spacing";
        private const string VIEWER_KEY_SCREEN_SLEEP = "sleep-period";
        private const string VIEWER_KEY_USE_PUBLISHER_CSS = "publishers-css";
        private const string VIEWER_KEY_EINK_FULL_REFRESH = "eink-full-refresh";
        private const string VIEWER_KEY_USE_SYSTEM_BRIGHTNESS = "system-birghtness";
        private const string VIEWER_KEY_USE_BACKGROUND_GRADIENT = "background-gradient";
        private const string VIEWER_KEY_OPEN_LAST_BOOK_ON_APP_START = "open-last-book-on-app-start";
        private const string VIEWER_KEY_ONE_HAND_PAGE_CHANGE = "one-hand-page-change";
        private const string VIEWER_KEY_LAST_BOOK_VERSION_INFO_ID = "last-book-version-info-id";

        #endregion

        #region CreateCommand

        /// <summary>
        /// The only placeholder is {0}, the default alignment: JUSTIFY becomes "justify" through
        /// ToLower, which the Align getter still parses because Enum.Parse is called with
        /// ignoreCase. Optional settings are seeded as NULL so their "adjusted" flags start out
        /// false.
        /// </summary>
        public static readonly String FillCommand = string.Format(@"insert into ViewerConfig(key, value)
                        values ('mode', 'day');
                        insert into ViewerConfig(key, value)
                        values ('screen', 'auto');
                        insert into ViewerConfig(key, value)
                        values ('brightness', NULL);
                        insert into ViewerConfig(key, value)
                        values ('brightness-night', NULL);
                        insert into ViewerConfig(key, value)
                        values ('margin-top', NULL);
                        insert into ViewerConfig(key, value)
                        values ('margin-bottom', NULL);
                        insert into ViewerConfig(key, value)
                        values ('margin-left', NULL);
                        insert into ViewerConfig(key, value)
                        values ('margin-right', NULL);
                        insert into ViewerConfig(key, value)
                        values ('align', '{0}');
                        insert into ViewerConfig(key, value)
                        values ('title-bar', 'true');
                        insert into ViewerConfig(key, value)
                        values ('sleep-period', NULL);
                        insert into ViewerConfig(key, value)
                        values ('line-spacing', NULL);
                        insert into ViewerConfig(key, value)
                        values ('publishers-css', 'true');
                        insert into ViewerConfig(key, value)
                        values ('volume_ctrl', 'true');
                        insert into ViewerConfig(key, value)
                        values ('eink-full-refresh', 'true');
                        insert into ViewerConfig(key, value)
                        values ('chpt_time', 'false');
                        insert into ViewerConfig(key, value)
                        values ('system-birghtness', 'false');
                        insert into ViewerConfig(key, value)
                        values ('background-gradient', 'false');
                        insert into ViewerConfig(key, value)
                        values ('one-hand-page-change', 'false');
                        insert into ViewerConfig(key, value)
                        values ('open-last-book-on-app-start', 'false');
                ", DEFAULT_TEXT_ALIGN.ToString().ToLower());

        /// <summary>
        /// Fixed defaults exposed as instance properties; DEFAULT_LINE_SPACING (1.5) is written by
        /// restoreDefaults and is also the fallback when a stored line spacing fails to parse.
        /// </summary>
        public double DEFAULT_LINE_SPACING
        {
            get { return 1.5; }
        }

        public int DEFAULT_MARGINS
        {
            get { return 20; }
        }

        public int DEFAULT_SIDE_MARGINS
        {
            get { return 12; }
        }

        public int TITLE_BAR_HEIGHT
        {
            get { return 0; }
        }

        /// <summary>
        /// Being a const, this can be read by the static FillCommand initializer above even though
        /// it is declared later.
        /// </summary>
        private const ViewerTextAlign DEFAULT_TEXT_ALIGN = ViewerTextAlign.JUSTIFY;

        /// <summary>
        /// value must allow NULL, because the nullable settings rely on a NULL or empty value
        /// meaning "not adjusted".
        /// </summary>
        public const string CreateCommand = @"create table ViewerConfig(
	                key varchar(20) NOT NULL PRIMARY KEY,
	                value varchar(20) DEFAULT NULL
                );";

        #endregion

        /// <summary>
        /// Cached copies of the required boolean settings; each getter fills its field on first
        /// access and each setter overwrites it after writing to the table.
        /// </summary>
        private bool? showChapterTime;
        
        private bool? useSystemBrightness;

        private bool? useBackgroundGradient;

        private bool? volumeCtrl;

        private bool? einkFullRefresh;

        private bool? openLastBookOnAppStart;

        private bool? oneHandPageChange;

        /// <summary>
        /// Each "Set" flag below caches whether the matching optional value is present, and is
        /// filled together with that value by one check helper call.
        /// </summary>
        private bool? lastBookVersionInfoIdSet;

        private long? lastBookVersionInfoId;

        /// <summary>
        /// Enum settings are stored as their names and parsed on first read.
        /// </summary>
        private ViewerMode? mode;

        private ViewerOrientation? orientation;

        private ViewerTextAlign? align;

        private bool? titleBar;

        private bool? useDefaultCss;

        private bool? brightnessSet;

        private bool? brightnessNightSet;

        private int? brightness;

        private int? brightnessNight;

        private bool? topMarginSet;

        private int? topMargin;

        private bool? bottomMarginSet;

        private int? bottomMargin;

        private bool? leftMarginSet;

        private int? leftMargin;

        private bool? rightMarginSet;

        private int? rightMargin;

        private bool? sleepSet;

        private int? sleepPeriod;

        private bool? lineSpacingSet;

        private double? lineSpacing;
        
        /// <summary>
        /// The key goes in by string formatting on {0} and the value by the named parameter :val,
        /// so a null value can be bound as SQL NULL.
        /// </summary>
        protected override string UpdateQueryFormat
        {
            get { return "UPDATE ViewerConfig SET value = :val WHERE key = '{0}'"; }
        }

        protected override string SelectQueryFormat
        {
            get { return "SELECT value FROM ViewerConfig WHERE key = '{0}'"; }
        }

        /// <summary>
        /// Column order here is value then key, unlike the table definition; the VALUES list
        /// follows the same order.
        /// </summary>
        protected override string InsertQueryFormat
        {
            get { return "INSERT INTO ViewerConfig(value, key) VALUES (:val, '{0}')"; }
        }

        /// <summary>
        /// Every assignment goes through a property setter, so each line issues its own write to
        /// the table and refreshes the cache; Brightness, the four margins, ScreenSleepPeriod and
        /// LastBookVersionInfoId set to null also set their "adjusted" flags to false.
        /// </summary>
        public void restoreDefaults()
        {
            Align = DEFAULT_TEXT_ALIGN;
            RightMargin = LeftMargin = TopMargin = BottomMargin = Brightness = null;
            LineSpacing = DEFAULT_LINE_SPACING;
            Mode = ViewerMode.DAY;
            Orientation = ViewerOrientation.AUTO;
            ScreenSleepPeriod = null;
            ShowTitleBar = true;
            UsePublisherCss = true;
            VolumeCtrl = true;
            EinkFullRefresh = true;
            ShowTimeTillChapterEnd = false;
            UseSystemBrightness = false;
            UseBackgroundGradient = true;
            OpenLastBookOnAppStart = false;
            OneHandPageChange = false;
            LastBookVersionInfoId = null;
        }

        /// <summary>
        /// Returns true as soon as any pair differs. The comparisons from Align to UsePublisherCss
        /// use this instance's backing fields as they stand, including null for anything not yet
        /// read, while the later ones go through the properties, which load from the table on first
        /// access. Nullable operands compare equal only when both are null or both hold equal
        /// values.
        /// </summary>
        public bool isDifferentThan(IViewerConfig copy)
        {
            return copy.Align != align 
                || copy.BottomMargin != bottomMargin
                || copy.IsBottomMarginAdjusted != bottomMarginSet
                || copy.Brightness != brightness
                || copy.BrightnessNight != brightnessNight
                || copy.IsBrightnessAdjusted != brightnessSet
                || copy.LeftMargin != leftMargin
                || copy.IsLeftMarginAdjusted != leftMarginSet
                || copy.LineSpacing != lineSpacing
                || copy.IsLineSpacingAdjusted != lineSpacingSet
                || copy.Mode != mode
                || copy.Orientation != orientation
                || copy.RightMargin != rightMargin
                || copy.IsRightMarginAdjusted != rightMarginSet
                || copy.ScreenSleepPeriod != sleepPeriod
                || copy.IsScreenSleepTimeAdjusted != sleepSet
                || copy.ShowTitleBar != titleBar
                || copy.TopMargin != topMargin
                || copy.IsTopMarginAdjusted != topMarginSet
                || copy.UsePublisherCss != useDefaultCss
                || copy.VolumeCtrl != VolumeCtrl
                || copy.ShowTimeTillChapterEnd != ShowTimeTillChapterEnd
                || copy.EinkFullRefresh != EinkFullRefresh
                || copy.UseSystemBrightness != UseSystemBrightness
                || copy.UseBackgroundGradient != UseBackgroundGradient
                || copy.OpenLastBookOnAppStart != OpenLastBookOnAppStart
                || copy.OneHandPageChange != OneHandPageChange
                || copy.LastBookVersionInfoId != LastBookVersionInfoId;
        }

        /// <summary>
        /// Same lazy pattern as the other boolean settings: read once, cache, and return the cached
        /// value afterwards.
        /// </summary>
        public bool ShowTimeTillChapterEnd
        {
            get
            {
                if (!showChapterTime.HasValue)
                {
					// If getProperty throws, the assignment never happens and the field stays
					// null, so the next call tries the read again.
					showChapterTime = getProperty<bool>(VIEWER_KEY_CHAPTER_TIME);
                }
				return showChapterTime.Value;
            }
            set
            {
				// The table is written before the cache so that a failed write leaves the cached
				// value unchanged.
				updateProperty(VIEWER_KEY_CHAPTER_TIME, value, false);
				showChapterTime = value;
            }
        }

        public bool UseSystemBrightness
        {
            get
            {
                if (!useSystemBrightness.HasValue)
                {
                    useSystemBrightness = getProperty<bool>(VIEWER_KEY_USE_SYSTEM_BRIGHTNESS);
                }
                return useSystemBrightness.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_USE_SYSTEM_BRIGHTNESS, value, false);
                useSystemBrightness = value;
            }
        }

        public bool UseBackgroundGradient
        {
            get
            {
                if (!useBackgroundGradient.HasValue)
                {
                    useBackgroundGradient = getProperty<bool>(VIEWER_KEY_USE_BACKGROUND_GRADIENT);
                }
                return useBackgroundGradient.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_USE_BACKGROUND_GRADIENT, value, false);
                useBackgroundGradient = value;
            }
        }

        public bool VolumeCtrl
        {
            get
            {
                if (!volumeCtrl.HasValue)
                {
					volumeCtrl = getProperty<bool>(VIEWER_KEY_VOLUME_CTRL);
                }
                return volumeCtrl.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_VOLUME_CTRL, value, false);
                volumeCtrl = value;
            }
        }

        public bool EinkFullRefresh
        {
            get
            {
                if (!einkFullRefresh.HasValue)
                {
                    einkFullRefresh = getProperty<bool>(VIEWER_KEY_EINK_FULL_REFRESH);
                }
                return einkFullRefresh.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_EINK_FULL_REFRESH, value, false);
                einkFullRefresh = value;
            }
        }
        
        public bool OpenLastBookOnAppStart
        {
            get
            {
                if (!openLastBookOnAppStart.HasValue)
                {
                    openLastBookOnAppStart = getProperty<bool>(VIEWER_KEY_OPEN_LAST_BOOK_ON_APP_START);
                }
                return openLastBookOnAppStart.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_OPEN_LAST_BOOK_ON_APP_START, value, false);
                openLastBookOnAppStart = value;
            }
        }
        
        public bool OneHandPageChange
        {
            get
            {
                if (!oneHandPageChange.HasValue)
                {
                    oneHandPageChange = getProperty<bool>(VIEWER_KEY_ONE_HAND_PAGE_CHANGE);
                }
                return oneHandPageChange.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_ONE_HAND_PAGE_CHANGE, value, false);
                oneHandPageChange = value;
            }
        }
        
        /// <summary>
        /// Reading this flag also fills lastBookVersionInfoId through the out parameter, so both
        /// come from one row read.
        /// </summary>
        public bool IsLastBookVersionInfoIdSpecified
        {
            get
            {
                if (!lastBookVersionInfoIdSet.HasValue)
                {
                    lastBookVersionInfoIdSet = checkNullableProperty(VIEWER_KEY_LAST_BOOK_VERSION_INFO_ID, out lastBookVersionInfoId);
                }
                return lastBookVersionInfoIdSet.Value;
            }
        }

        public long? LastBookVersionInfoId
        {
            get
            {
                // Going through the flag property forces the lazy read, so lastBookVersionInfoId
                // is never returned before it has been loaded.
                if (!IsLastBookVersionInfoIdSpecified)
                {
                    return null;
                }
                return lastBookVersionInfoId;
            }
            set
            {
                // Storing null writes NULL to the row; the flag then becomes false, so later reads
                // return null without touching the table.
                lastBookVersionInfoId = updateNullableProperty(VIEWER_KEY_LAST_BOOK_VERSION_INFO_ID, value);
                lastBookVersionInfoIdSet = value != null;
            }
        }
        
        public ViewerMode Mode
        {
			get
			{
				if (!mode.HasValue)
				{
					// ignoreCase lets the seeded "day" and the stored "DAY" written by the setter
					// both parse; a value that names no member makes Enum.Parse throw, and the
					// exception reaches the caller.
					mode = (ViewerMode) Enum.Parse(typeof(ViewerMode), getProperty<String>(VIEWER_KEY_MODE), true);
				}
				return (ViewerMode)mode;
			}
			set
			{
				// Stored as the enum name, e.g. ViewerMode.DAY becomes "DAY".
				updateProperty(VIEWER_KEY_MODE, value.ToString(), false);
                mode = value;
			}
        }

        public ViewerOrientation Orientation
        {
			get
			{
				// The stored string is fetched on every call, though it is parsed only while
				// nothing is cached.
				var value = getProperty<String>(VIEWER_KEY_SCREEN);
				if (!orientation.HasValue)
				{
                    orientation = (ViewerOrientation)Enum.Parse(typeof(ViewerOrientation), value, true);
				}
				return (ViewerOrientation)orientation;
			}
			set
			{
				updateProperty(VIEWER_KEY_SCREEN, value.ToString(), false);
                orientation = value;
			}
        }

        public ViewerTextAlign Align
        {
			get
			{
                if (!align.HasValue)
                {
                    // Unlike Mode and Orientation, a bad stored value falls back to JUSTIFY;
                    // ArgumentNullException derives from ArgumentException, so a NULL row is
                    // caught too. The fallback is cached but not written back to the table.
                    try
                    {
                        align = (ViewerTextAlign) Enum.Parse(typeof(ViewerTextAlign), getProperty<String>(VIEWER_KEY_ALIGN), true);
                    }
                    catch (ArgumentException)
                    {
                        align = ViewerTextAlign.JUSTIFY;
                    }
                }
				return (ViewerTextAlign)align;
			}
			set
			{
                // Stores the member name, e.g. "JUSTIFY", which the getter parses
                // case-insensitively.
                updateProperty(VIEWER_KEY_ALIGN, value.ToString(CultureInfo.InvariantCulture), false);
                align = value;
			}
        }

        public bool ShowTitleBar
        {
			get
			{
                if (!titleBar.HasValue)
                {
                    titleBar = getProperty<bool>(VIEWER_KEY_TITLE_BAR);
                }
                return titleBar.Value;
			}
			set
			{
                updateProperty(VIEWER_KEY_TITLE_BAR, value, false);
                titleBar = value;
			}
        }

        public bool UsePublisherCss
        {
            get
            {
                if (!useDefaultCss.HasValue)
                {
                    useDefaultCss = getProperty<bool>(VIEWER_KEY_USE_PUBLISHER_CSS);
                }
                return useDefaultCss.Value;
            }
            set
            {
                updateProperty(VIEWER_KEY_USE_PUBLISHER_CSS, value, false);
                useDefaultCss = value;
            }
        }

        /// <summary>
        /// Fills both brightnessSet and brightness in one read; the other "Adjusted" flags below
        /// work the same way for their own keys.
        /// </summary>
        public bool IsBrightnessAdjusted
        {
			get
			{
				if (!brightnessSet.HasValue)
				{
					brightnessSet = checkNullableProperty(VIEWER_KEY_BRIGHTNESS, out brightness);
				}
				return brightnessSet.Value;
			} 
        }

		public bool IsBrightnessNightAdjusted
		{
			get
			{
				if (!brightnessNightSet.HasValue)
				{
					brightnessNightSet = checkNullableProperty(VIEWER_KEY_BRIGHTNESS_NIGHT, out brightnessNight);
				}
				return brightnessNightSet.Value;
			}
		}

        public int? Brightness
        {
			get { 
                // When not adjusted, null is returned regardless of the backing value.
                if (!IsBrightnessAdjusted) {
                    return null;
                }
				return brightness;
			}

            set { 
                // updateNullableProperty returns its argument, so the cache holds exactly what was
                // written; null both clears the row value and marks the setting unadjusted.
                brightness = updateNullableProperty(VIEWER_KEY_BRIGHTNESS, value);
				brightnessSet = value != null;
            }
        }

		public int? BrightnessNight
		{
			get
			{
				if (!IsBrightnessNightAdjusted)
				{
					return null;
				}
				return brightnessNight;
			}

			set
			{
				brightnessNight = updateNullableProperty(VIEWER_KEY_BRIGHTNESS_NIGHT, value);
				brightnessNightSet = value != null;
			}
		}

        public bool IsTopMarginAdjusted
        {
			get
			{
				if (!topMarginSet.HasValue)
				{
					topMarginSet = checkNullableProperty(VIEWER_KEY_MARGIN_TOP, out topMargin);
				}
				return topMarginSet.Value;
			} 
        }

        /// <summary>
        /// TopMargin, BottomMargin, LeftMargin, RightMargin and ScreenSleepPeriod follow the
        /// Brightness pattern, each over its own key and flag.
        /// </summary>
        public int? TopMargin
        {
			get { 
                if (!IsTopMarginAdjusted) {
                    return null;
                }
				return topMargin;
			}

            set { 
                topMargin = updateNullableProperty(VIEWER_KEY_MARGIN_TOP, value);
				topMarginSet = value != null;
            }
        }

        public bool IsBottomMarginAdjusted
        {
			get
			{
				if (!bottomMarginSet.HasValue)
				{
					bottomMarginSet = checkNullableProperty(VIEWER_KEY_MARGIN_BOTTOM, out bottomMargin);
				}
				return bottomMarginSet.Value;
			}
        }

        public int? BottomMargin
        {
			get { 
                if (!IsBottomMarginAdjusted) {
                    return null;
                }
				return bottomMargin;
			}

            set { 
                bottomMargin = updateNullableProperty(VIEWER_KEY_MARGIN_BOTTOM, value);
				bottomMarginSet = value != null;
            }
        }

        public bool IsLeftMarginAdjusted
        {
			get
			{
				if (!leftMarginSet.HasValue)
				{
					leftMarginSet = checkNullableProperty(VIEWER_KEY_MARGIN_LEFT, out leftMargin);
				}
				return leftMarginSet.Value;
			}
        }

        public int? LeftMargin
        {
			get { 
                if (!IsLeftMarginAdjusted) {
                    return null;
                }
				return leftMargin;
			}

            set { 
                leftMargin = updateNullableProperty(VIEWER_KEY_MARGIN_LEFT, value);
				leftMarginSet = value != null;
            }
        }

        public bool IsRightMarginAdjusted
        {
			get
			{
				if (!rightMarginSet.HasValue)
				{
					rightMarginSet = checkNullableProperty(VIEWER_KEY_MARGIN_RIGHT, out rightMargin);
				}
				return rightMarginSet.Value;
			}
        }

        public int? RightMargin
        {
			get { 
                if (!IsRightMarginAdjusted) {
                    return null;
                }
				return rightMargin;
			}

            set { 
                rightMargin = updateNullableProperty(VIEWER_KEY_MARGIN_RIGHT, value);
				rightMarginSet = value != null;
            }
        }

        public bool IsScreenSleepTimeAdjusted
        {
			get
			{
				if (!sleepSet.HasValue)
				{
					sleepSet = checkNullableProperty(VIEWER_KEY_SCREEN_SLEEP, out sleepPeriod);
				}
				return sleepSet.Value;
			}
        }

        public int? ScreenSleepPeriod
        {
			get { 
                if (!IsScreenSleepTimeAdjusted) {
                    return null;
                }
				return sleepPeriod;
			}

            set { 
                sleepPeriod = updateNullableProperty(VIEWER_KEY_SCREEN_SLEEP, value);
				sleepSet = value != null;
            }
        }

        public bool IsLineSpacingAdjusted
        {
			get
			{
				if (!lineSpacingSet.HasValue)
				{
					// Uses the double helper, which parses with the invariant culture so "1.5"
					// reads the same under any system locale.
					lineSpacingSet = checkDoubleNullableProperty(VIEWER_KEY_LINE_SPACING, out lineSpacing);
				}
				return lineSpacingSet.Value;
			}
        }

        /// <summary>
        /// A stored value that fails to parse leaves the flag false, so this getter returns null
        /// even though the backing field then holds the 1.5 fallback.
        /// </summary>
        public double? LineSpacing
        {
			get { 
                if (!IsLineSpacingAdjusted) {
                    return null;
                }
				return lineSpacing;
			}

			set
			{
				lineSpacing = updateDoubleNullableProperty(VIEWER_KEY_LINE_SPACING, value);
				lineSpacingSet = value != null;
			}
        }

		/// <summary>
		/// Returns true and the parsed number when the row holds a non-empty string; for NULL or ""
		/// it returns false and sets the out value to null. Example: "42" yields true and 42.
		/// </summary>
		private bool checkNullableProperty(String key, out long? update)
		{
			var prop = getProperty<String>(key);
			var isValid = !String.IsNullOrEmpty(prop);
			if (isValid)
			{
				// long.Parse throws on malformed text such as "4x", and the exception reaches the
				// caller of the flag property.
				update = long.Parse(prop);
				return isValid;
			}
			update = null;
			return isValid;
		}

		/// <summary>
		/// Same as the long overload, for the int-valued settings; "24" yields true and 24.
		/// </summary>
		private bool checkNullableProperty(String key, out int? update)
		{
			var prop = getProperty<String>(key);
			var isValid = !String.IsNullOrEmpty(prop);
			if (isValid)
			{
				update = int.Parse(prop);
				return isValid;
			}
			update = null;
			return isValid;
		}

		/// <summary>
		/// Parses with NumberStyles.Float and the invariant culture, matching the writer in
		/// updateDoubleNullableProperty.
		/// </summary>
		private bool checkDoubleNullableProperty(String key, out double? update)
		{
			var prop = getProperty<String>(key);
            update = null;
            if (String.IsNullOrEmpty(prop))
            {
                return false;
            }
            double tmp;
            // NumberStyles.Float allows no thousands separator, so "1,5" fails here rather than
            // parsing as 15.
            if (!double.TryParse(prop, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp))
            {
                // The fallback value is returned with false, so callers treat it as not adjusted.
                update = DEFAULT_LINE_SPACING;
                return false;
            }
		    update = tmp;
		    return true;
		}

		private int? updateNullableProperty(String key, int? val)
		{
			// The nullable writers pass true as the third argument where the plain setters pass
			// false; null is passed through as a null string, so the row is written as NULL.
			updateProperty(key, val != null ? val.ToString() : null, true);
			return val;
		}

		private long? updateNullableProperty(String key, long? val)
		{
			// Same as the int overload, used for LastBookVersionInfoId.
			updateProperty(key, val != null ? val.ToString() : null, true);
			return val;
		}

		private double? updateDoubleNullableProperty(String key, double? val)
		{
			// Formats with the invariant culture so the text round-trips through
			// checkDoubleNullableProperty, e.g. 1.5 is written as "1.5".
			updateProperty(key, val != null ? string.Format(CultureInfo.InvariantCulture, "{0}", val) : null,
				true);
			return val;
		}

        /// <summary>
        /// Copies the cached backing fields into a new instance through an object initializer;
        /// fields left null in the copy are filled by their getters on first access, in the same
        /// way as in any fresh instance.
        /// </summary>
        public object Clone()
        {
            return new SqlViewerConfig
            {
                align = align,
                bottomMargin = bottomMargin,
                bottomMarginSet = bottomMarginSet,
                brightness = brightness,
                brightnessSet = brightnessSet,
                brightnessNight = brightnessNight,
                brightnessNightSet = brightnessNightSet,
                leftMargin = leftMargin,
                leftMarginSet = leftMarginSet,
                lineSpacing = lineSpacing,
                lineSpacingSet = lineSpacingSet,
                mode = mode,
                orientation = orientation,
                rightMargin = rightMargin,
                rightMarginSet = rightMarginSet,
                sleepPeriod = sleepPeriod,
                sleepSet = sleepSet,
                titleBar = titleBar,
                topMargin = topMargin,
                topMarginSet = topMarginSet,
                useDefaultCss = useDefaultCss,
                volumeCtrl = volumeCtrl,
                showChapterTime = showChapterTime,
                useSystemBrightness = useSystemBrightness,
                useBackgroundGradient = useBackgroundGradient,
                openLastBookOnAppStart = openLastBookOnAppStart
            };
        }
    }
}
