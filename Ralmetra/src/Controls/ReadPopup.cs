/*
 * Shows a popup of reading settings with two panels: a common panel with font size buttons, a bold
 * toggle and an advanced settings button, and a font face panel with a list of fonts. Each control
 * writes its choice straight into Config.Instance.GuiSettings, sends an analytics event through
 * the application object, and then raises one of the public events so the owner can redraw the
 * text. The constructor inflates the layout before Initialize wires the handlers, because every
 * control property looks its view up in ContentView on each access. Switching panels toggles the
 * visibility of the two groups, and _isFont records which one is showing; PressBack and Dismiss
 * read it to return to the common panel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Native.Platforms;

namespace Ralmetra.Controls 
{
    using Helpers;
    using Helpers.Adapters;
    using DK.Ostebaronen.Droid.ViewPagerIndicator;
    using Ralmetra.Model;
    using Mobile.Localization;
    using Button = global::Android.Widget.Button;
    using View = global::Android.Views.View;

    public class ReadPopup : global::Android.Widget.PopupWindow
    {
        public const int MaxBrightness = 255;
        public const int MinBrightness = 15;

        /// <summary>
        /// True while the font face panel is visible. ShowFontFaceSetup sets it, and FontChange and
        /// ShowCommonSettings clear it.
        /// </summary>
        private bool _isFont;
        private RalmetraApplication _app;
        /// <summary>
        /// Kept so FontList_ItemClick can read items and mark the current font without casting
        /// FontList.Adapter.
        /// </summary>
        private FontAdapter adapter;

        public bool FontFaceSetupShown {
            get
            {
                return _isFont;
            }
        }
        /// <summary>
        /// Every control property calls FindViewById on each access instead of caching the view,
        /// and returns null while ContentView is null.
        /// </summary>
        protected Button FontButton
        {
            get { return ContentView?.FindViewById<Button>(Resource.Id.popup_read_settings_font1); }
        }
        protected Button FontSmall
        {
            // FontSmall is the button that lowers the font size through Button_SmallClick, and
            // FontBig is the one that raises it.
            get { return ContentView?.FindViewById<Button>(Resource.Id.popup_read_settings_font_increase1); }
        }
        protected Button FontBig
        {
            get { return ContentView?.FindViewById<Button>(Resource.Id.popup_read_settings_font_decrease1); }
        }
        protected CustomListView FontList
        {
            get { return ContentView?.FindViewById<CustomListView>(Resource.Id.list); }
        }
        protected ToggleButton FontBold
        {
            get { return ContentView?.FindViewById<ToggleButton>(Resource.Id.popup_read_settings_font_bold); }
        }
        protected ViewGroup FontSettings
        {
            get { return ContentView?.FindViewById<ViewGroup>(Resource.Id.popap_font); }
        }
        protected LinearLayout All
        {
            get { return ContentView?.FindViewById<LinearLayout>(Resource.Id.common); }
        }
        protected Button AdvancedButton
        {
            get { return ContentView?.FindViewById<Button>(Resource.Id.popup_read_settings_more); }
        }
        protected TextView BoldCaption
        {
            get { return ContentView?.FindViewById<TextView>(Resource.Id.popup_read_settings_name_font_bold); }
        }
        /// <summary>
        /// The Android runtime uses this constructor to wrap an existing Java instance. It does not
        /// call Initialize, so this wrapper attaches no handlers.
        /// </summary>
        public ReadPopup(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        public ReadPopup(global::Android.Content.Context context)
            : base(context)
        {
            // The layout is inflated with a null root, so the popup's size comes from the
            // WrapContent values set below.
            ContentView = LayoutInflater.From(context).Inflate(Resource.Layout.popup_read_settings, null);

            Width = Height = ViewGroup.LayoutParams.WrapContent;

            // Focusable lets the popup take key events, and the focus handling for devices without
            // a touch screen in Show and ShowFontFaceSetup depends on that.
            Focusable = true;
            SetBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.Transparent));
            // The handlers below send analytics through _app, so the application context must be a
            // RalmetraApplication.
            _app = context.ApplicationContext as RalmetraApplication;

            Initialize(context);
        }

        protected override void Dispose(Boolean disposing)
        {
            // The handlers are detached before the base dispose, while the view lookups still
            // resolve. The adapter cast is wrapped because the list or its adapter may already be
            // disposed.
            FontButton.Click -= ButtonFont_Click;
            FontSmall.Click -= Button_SmallClick;
            FontBig.Click -= ButtonBig_Click;
            FontBold.Click -= FontBold_Click;
            try
            {
                ((FontAdapter)FontList.Adapter).FontChange -= FontChange;
            }
            catch (ObjectDisposedException)
            {
                // ignored
            }

            // Clearing the public events drops the owner's subscriptions, so the popup holds no
            // references to the owner after disposal.
            OnFontChange = null;
            OnFontSizeChange = null;
            OnFontWeightChange = null;
            OnAdvancedSettingsRequest = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Resyncs only the bold toggle from the stored setting; the size buttons, the font list
        /// and the visible panel are not refreshed here.
        /// </summary>
        public void UpdateState()
        {
            FontBold.Checked = Config.Instance.GuiSettings.FontBold;
        }

        private void Initialize(global::Android.Content.Context context)
        {
            // The same bold serif typeface is applied to every caption button.
            Typeface tf = TypefaceManager.Get("DroidSerif-Bold.ttf");

            AdvancedButton.Text = StringResources.AdvancedSettings;
            AdvancedButton.SetTypeface(tf, TypefaceStyle.Bold);
            FontButton.Text = StringResources.Font;
            FontButton.SetTypeface(tf, TypefaceStyle.Bold);
            FontSmall.SetTypeface(tf, TypefaceStyle.Bold);
            FontBig.SetTypeface(tf, TypefaceStyle.Bold);
            BoldCaption.Text = StringResources.SettingsBold;

            // Sets the enabled state of the size buttons from the stored size before the first
            // click.
            CheckFontSizeChangeEnabled();

            FontButton.Click += ButtonFont_Click;
            FontSmall.Click += Button_SmallClick;
            FontBig.Click += ButtonBig_Click;
            AdvancedButton.Click += ButtonAdvanced_Click;

            // A font selection reaches FontChange in two ways: through the adapter's own
            // FontChange event, which is subscribed on every device, and through the list's
            // ItemClick, which is subscribed only when the device has no touch screen.
            adapter = new FontAdapter(context, 0, Model.Font.All);
            FontList.Adapter = adapter;
            if (!DeviceHardwareUtils.IsTouchScreen)
            {
                FontList.ItemClick += FontList_ItemClick;
            }
            FontBold.Click += FontBold_Click;

            // Maps the stored font name back to a Font so the list can mark the current font.
            adapter.CurrentFont = Model.Font.FontByName(Config.Instance.GuiSettings.FontName);
            adapter.FontChange += FontChange;
        }

        private void FontList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Applies the choice first, which also switches back to the common panel. It then
            // marks the font in the adapter and invalidates the list so the marker is redrawn.
            var font = adapter.GetItem(e.Position);
            FontChange(font);
            adapter.CurrentFont = font;
            adapter.NotifyDataSetInvalidated();
        }

        private void ButtonAdvanced_Click(object sender, EventArgs e)
        {
            OnAdvancedSettingsRequest?.Invoke();
        }

        private void FontBold_Click(object sender, EventArgs e)
        {
            // A ToggleButton has already flipped Checked by the time Click fires, so the new value
            // is read and stored as it is.
            var bold = FontBold.Checked;
            Config.Instance.GuiSettings.FontBold = bold;
            _app.GASendEvent("Book", "FontBold", Config.Instance.GuiSettings.FontBold.ToString(), 0);
            OnFontWeightChange?.Invoke(bold);
        }

        /// <summary>
        /// Returns at once if the popup is already showing. maxHeight caps the height of the font
        /// list. The popup is anchored to the right and top of the parent's window and offset by x
        /// and y. Disposed objects and argument errors raised while showing are logged and
        /// swallowed.
        /// </summary>
        public void Show(View parent, Int32 x, Int32 y, int? maxHeight)
        {
            try
            {
                if (IsShowing) return;
                FontList.SetMaxHeight(maxHeight);
                // Closing the popup from outside goes through popup_DismissEvent, which calls this
                // class's Dismiss so the common panel is restored.
                DismissEvent += popup_DismissEvent;
                ShowAtLocation(parent, GravityFlags.Right | GravityFlags.Top, x, y);

                // Re-evaluates the size buttons, because the stored size may have changed since
                // they were last updated.
                CheckFontSizeChangeEnabled();

                // On devices without a touch screen, focus goes to the decrease button unless a
                // size button or the font button already holds it, so the keys have a starting
                // point.
                if (!DeviceHardwareUtils.IsTouchScreen && !FontSmall.IsFocused && !FontBig.IsFocused && !FontButton.IsFocused)
                    FontSmall.RequestFocus();
            }
            catch (ObjectDisposedException ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            catch (ArgumentException ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        void popup_DismissEvent(object sender, EventArgs e)
        {
            Dismiss();
        }

        //Event's
        public event Action<Int32> OnLightChange;
        /// <summary>
        /// OnFontChange passes the chosen Font object, not the stored name. OnFontSizeChange passes
        /// true for an increase and false for a decrease. OnFontWeightChange passes the new bold
        /// state.
        /// </summary>
        public event Action<Model.Font> OnFontChange;
        public event Action<Boolean> OnFontSizeChange;
        public event Action<Boolean> OnFontWeightChange;
        public event Action OnAdvancedSettingsRequest;
        
        private void ButtonFont_Click(object sender, EventArgs e)
        {
            ShowFontFaceSetup();
        }

        /// <summary>
        /// Public so the owner can open the font panel directly. It enables scrolling on the list,
        /// hides the common panel and, when there is no touch screen, moves focus to FontBold.
        /// </summary>
        public void ShowFontFaceSetup()
        {
            FontList.ScrollEnabled = true;
            All.Visibility = ViewStates.Gone;
            FontSettings.Visibility = ViewStates.Visible;
            _isFont = true;
            if (!DeviceHardwareUtils.IsTouchScreen)
            {
                FontBold.RequestFocus();
            }
        }

        /// <summary>
        /// Пользователь выбрал другой шрифт
        /// </summary>
        /// <param name="currentFont"></param>
        private void FontChange(Model.Font currentFont)
        {
            _app.GASendEvent("Book", "FontType", currentFont.Name, 0);
            // The entry named default is stored under the name that the settings give for
            // FontNames.Default, so the config always holds a concrete font name. The event still
            // carries the chosen Font.
            if (currentFont.Name == "default")
            {
                Config.Instance.GuiSettings.FontName = Config.Instance.GuiSettings.GetFontName(FontNames.Default);
            }
            else
            {
                Config.Instance.GuiSettings.FontName = currentFont.Name;
            }
            OnFontChange?.Invoke(currentFont);
            // Choosing a font always closes the font panel and brings back the common one.
            All.Visibility = ViewStates.Visible;
            FontSettings.Visibility = ViewStates.Gone;
            _isFont = false;
        }

        private void Button_SmallClick(object sender, EventArgs e)
        {
            // When the size is at or below MIN_FONT_SIZE, the click is ignored and no analytics or
            // event is sent. Otherwise the size drops by one FONT_STEP, and the buttons are
            // re-evaluated before the owner is told.
            if (Config.Instance.GuiSettings.FontSize <= Config.Instance.GuiSettings.MIN_FONT_SIZE) return;

            Config.Instance.GuiSettings.FontSize -= Config.Instance.GuiSettings.FONT_STEP;
            CheckFontSizeChangeEnabled();
            _app.GASendEvent("Book", "FontDecrease", Config.Instance.GuiSettings.FontSize.ToString(), 0);
            OnFontSizeChange?.Invoke(false);
        }

        private void ButtonBig_Click(object sender, EventArgs e)
        {
            // This mirrors the decrease handler: at or above MAX_FONT_SIZE nothing happens;
            // otherwise the size rises by one FONT_STEP.
            if (Config.Instance.GuiSettings.FontSize >= Config.Instance.GuiSettings.MAX_FONT_SIZE) return;

            Config.Instance.GuiSettings.FontSize += Config.Instance.GuiSettings.FONT_STEP;
            CheckFontSizeChangeEnabled();
            _app.GASendEvent("Book", "FontIncrease", Config.Instance.GuiSettings.FontSize.ToString(), 0);
            OnFontSizeChange?.Invoke(true);
        }

        /// <summary>
        /// Изменение активности кнопок при достижении крайних размеров шрифта.
        /// </summary>
        private void CheckFontSizeChangeEnabled()
        {
            var fontSize = Config.Instance.GuiSettings.FontSize;
            // Each button is disabled exactly at its own bound. For example, when FontSize equals
            // MAX_FONT_SIZE, FontBig is disabled, while FontSmall stays enabled as long as MAX is
            // above MIN.
            FontBig.Enabled = (fontSize < Config.Instance.GuiSettings.MAX_FONT_SIZE);
            FontSmall.Enabled = (fontSize > Config.Instance.GuiSettings.MIN_FONT_SIZE);
        }

        /// <summary>
        /// Метод для возврата в основное окно настроек по нажатии кнопки Back в ридере
        /// </summary>
        public void PressBack()
        {
            // A Back press is ignored while the popup is hidden. From the font panel it returns to
            // the common panel and keeps the popup open; from the common panel it closes the
            // popup.
            if (!IsShowing) return;
            if (_isFont)
                ShowCommonSettings();
            else
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Resets to the common panel before closing, so the next Show always opens on it whichever
        /// panel was visible.
        /// </summary>
        public override void Dismiss()
        {
            ShowCommonSettings();
            base.Dismiss();
        }

        /// <summary>
        /// Reverses only the visibility switch made by ShowFontFaceSetup; it leaves list scrolling
        /// and focus unchanged.
        /// </summary>
        private void ShowCommonSettings()
        {
            All.Visibility = ViewStates.Visible;
            FontSettings.Visibility = ViewStates.Gone;
            _isFont = false;
        }
    }
}
