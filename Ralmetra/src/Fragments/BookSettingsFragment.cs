using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Controls;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using TextView = global::Android.Widget.TextView;
using ToggleButton = global::Android.Widget.ToggleButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// The e-book page of the settings screen: text alignment, font size, line spacing and side
    /// margins of the reader, the time till the chapter's end, e-ink full refresh, opening the last
    /// book on start, one-hand page change and the shelf as a list. Each control writes its setting
    /// at once; GetChanges tells the reader (as the settings screen's result) which of the settings
    /// it lays out by have changed since the page opened.
    /// </summary>
    public class BookSettingsFragment : BaseFragment, ISaveSettings
    {
        private static readonly ViewerTextAlign[] Alignments = (ViewerTextAlign[])Enum.GetValues(typeof(ViewerTextAlign));

        private IViewerConfig _initViewerConfig;
        private int _initFontSize;

        private TextView SettingsBookCaption => View?.FindViewById<TextView>(Resource.Id.SettingsBookCaption);
        private TextView SettingsAlignmentCaption => View?.FindViewById<TextView>(Resource.Id.SettingsAlignmentCaption);
        private TextView SettingsFontSizeCaption => View?.FindViewById<TextView>(Resource.Id.SettingsFontSizeCaption);
        private TextView SettingsLineSpacingCaption => View?.FindViewById<TextView>(Resource.Id.SettingsLineSpacingCaption);
        private TextView SettingsMarginsCaption => View?.FindViewById<TextView>(Resource.Id.SettingsMarginsCaption);
        private Spinner Align => View?.FindViewById<Spinner>(Resource.Id.Settings_Align);
        private SliderSettings TextSize => View?.FindViewById<SliderSettings>(Resource.Id.Settings_TextSize);
        private SliderSettings LineSpacing => View?.FindViewById<SliderSettings>(Resource.Id.Settings_LineSpacing);
        private SliderSettings Margins => View?.FindViewById<SliderSettings>(Resource.Id.Settings_Margins);
        private ToggleButton ShowTimeTillChapterEnd => View?.FindViewById<ToggleButton>(Resource.Id.Settings_ShowTimeTillChapterEnd);
        private ToggleButton EinkFullRefresh => View?.FindViewById<ToggleButton>(Resource.Id.Settings_EinkFullRefresh);
        private ToggleButton OpenBookOnAppStart => View?.FindViewById<ToggleButton>(Resource.Id.Settings_OpenBookOnAppStart);
        private ToggleButton OneHandPageChange => View?.FindViewById<ToggleButton>(Resource.Id.Settings_OneHandPageChange);
        private ToggleButton ShelfAsList => View?.FindViewById<ToggleButton>(Resource.Id.Settings_ShelfAsList);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return inflater.Inflate(Resource.Layout.Layout_BookSettings, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            LoadData();
            RegisterEvents();
        }

        public override void OnResume()
        {
            base.OnResume();
            SettingsBookCaption.Text = StringResources.SwitchButtonEbooks;
            SettingsAlignmentCaption.Text = StringResources.MainReaderSettingsViewTextAlignment;
            SettingsFontSizeCaption.Text = StringResources.Font;
            SettingsLineSpacingCaption.Text = StringResources.MainReaderSettingsViewLineSpacing;
            SettingsMarginsCaption.Text = StringResources.MainReaderSettingsViewMargins;
        }

        /// <summary>
        /// Runs before RegisterEvents, so putting the stored values into the controls saves nothing.
        /// </summary>
        private void LoadData()
        {
            var viewer = Config.Instance.ViewerSettings;
            var gui = Config.Instance.GuiSettings;
            // The settings as they were on opening; GetChanges compares against them.
            _initViewerConfig = (IViewerConfig)viewer.Clone();
            _initFontSize = gui.FontSize;

            Align.Adapter = new ArrayAdapter<string>(Activity, global::Android.Resource.Layout.SimpleSpinnerItem,
                Alignments.Select(align => align.ToString()).ToList());
            Align.SetSelection(Array.IndexOf(Alignments, viewer.Align));

            TextSize.Setup(gui.MIN_FONT_SIZE, gui.MAX_FONT_SIZE, gui.FONT_STEP, "");
            TextSize.Value = gui.FontSize;

            // 1.0 to 2.0 in tenths; the upper bound leaves room for the float steps' rounding.
            LineSpacing.Setup(1.0f, 2.05f, 0.1f, "x");
            LineSpacing.Value = viewer.LineSpacing ?? viewer.DEFAULT_LINE_SPACING;

            Margins.Setup(0, 40, 2, "");
            Margins.Value = viewer.LeftMargin ?? viewer.DEFAULT_SIDE_MARGINS;

            ShowTimeTillChapterEnd.Checked = viewer.ShowTimeTillChapterEnd;
            EinkFullRefresh.Checked = viewer.EinkFullRefresh;
            OpenBookOnAppStart.Checked = viewer.OpenLastBookOnAppStart;
            OneHandPageChange.Checked = viewer.OneHandPageChange;
            ShelfAsList.Checked = gui.ShelfView == ViewTypeInfo.ListView;
        }

        private void RegisterEvents()
        {
            Align.ItemSelected += (sender, e) =>
            {
                Config.Instance.ViewerSettings.Align = Alignments[e.Position];
            };

            TextSize.ValueChanged += (sender, e) =>
            {
                Config.Instance.GuiSettings.FontSize = (int)Math.Round(e.Value);
            };

            LineSpacing.ValueChanged += (sender, e) =>
            {
                Config.Instance.ViewerSettings.LineSpacing = Math.Round(e.Value, 1);
            };

            // The side margins: the left and the right one alike.
            Margins.ValueChanged += (sender, e) =>
            {
                var margin = (int)Math.Round(e.Value);
                Config.Instance.ViewerSettings.LeftMargin = margin;
                Config.Instance.ViewerSettings.RightMargin = margin;
            };

            ShowTimeTillChapterEnd.CheckedChange += (sender, e) =>
            {
                Config.Instance.ViewerSettings.ShowTimeTillChapterEnd = e.IsChecked;
            };

            EinkFullRefresh.CheckedChange += (sender, e) =>
            {
                Config.Instance.ViewerSettings.EinkFullRefresh = e.IsChecked;
            };

            OpenBookOnAppStart.CheckedChange += (sender, e) =>
            {
                Config.Instance.ViewerSettings.OpenLastBookOnAppStart = e.IsChecked;
            };

            OneHandPageChange.CheckedChange += (sender, e) =>
            {
                Config.Instance.ViewerSettings.OneHandPageChange = e.IsChecked;
            };

            ShelfAsList.CheckedChange += (sender, e) =>
            {
                Config.Instance.GuiSettings.ShelfView = e.IsChecked ? ViewTypeInfo.ListView : ViewTypeInfo.GridView;
            };
        }

        /// <summary>
        /// The reader's flags (ReadActivity.AdjustSettings) for the settings that changed since the
        /// page opened, or null when none of them did.
        /// </summary>
        public Intent GetChanges()
        {
            if (_initViewerConfig == null)
            {
                return null;
            }

            var viewer = Config.Instance.ViewerSettings;
            var changes = new Intent();
            var changed = false;

            void Flag(string name, bool value)
            {
                changes.PutExtra(name, value);
                changed |= value;
            }

            Flag("settingsAlign", viewer.Align != _initViewerConfig.Align);
            Flag("settingsFontSize", Config.Instance.GuiSettings.FontSize != _initFontSize);
            Flag("settingsLineSpacing", viewer.LineSpacing != _initViewerConfig.LineSpacing);
            Flag("settingsMarginsSide", viewer.LeftMargin != _initViewerConfig.LeftMargin || viewer.RightMargin != _initViewerConfig.RightMargin);
            // The time till the chapter's end is shown in the reader's title bar.
            Flag("settingsShowPosition", viewer.ShowTimeTillChapterEnd != _initViewerConfig.ShowTimeTillChapterEnd);

            return changed ? changes : null;
        }
    }
}
