/*
 * Provides the shared base for the book reading screen. It handles full-screen setup, the top bar
 * and bottom seek bar that slide in and out as the book menu, the table-of-contents fragment, a
 * lazily created settings popup, and the round trip to the settings screen. In OnCreate the
 * activity falls back to SplashActivity when the app event loop is missing; otherwise it fixes the
 * orientation, inflates Layout, wires the buttons and seek bar, applies night mode and starts with
 * the menu hidden. Subclasses do the page work: navigation, table of contents, fonts, margins and
 * title bar. This class calls those abstract methods when the popup, seek bar or settings results
 * report a change.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Controls;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Model;
using Ralmetra.Reader;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Utils;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content.Res;
using Android.Views.Animations;
using Android.Support.V4.App;
using Ralmetra.ViewModel;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Android.Support.V4.View;

namespace Ralmetra.Activities
{
    using global::Android.Support.V7.App;
    using Color = global::Android.Graphics.Color;
    using Font = global::Ralmetra.Model.Font;
    using Animation = global::Android.Views.Animations.Animation;
    using ImageButton = global::Android.Widget.ImageButton;
    using Log = global::Ralmetra.Core.Utils.Diag.Log;
    using SeekBar = global::Android.Widget.SeekBar;
    using View = global::Android.Views.View;
    
    public abstract class ReadActivity : ImportBookActivity, SeekBar.IOnSeekBarChangeListener, BookTocFragment.IBookTocFragmentListener
    {
        private ReadPopup _popup;
        protected bool initialized;
        /// <summary>
        /// Set in OnCreate to true when the activity was started with a view intent, rather than
        /// from inside the app.
        /// </summary>
        protected bool external;
        protected bool willRestartForOrientation;
        /// <summary>
        /// Set to true by ShowBookMenu and to false by HideBookMenu, so it tracks the last
        /// requested menu state, not the end of an animation.
        /// </summary>
        protected bool _menuVisible;
        /// <summary>
        /// Static, so it is shared by every instance of the activity; adjustScreenOrientation
        /// overwrites it with the requested orientation just before it applies a fixed one.
        /// </summary>
        protected static ScreenOrientation originalScreenOrientation;
        protected abstract View ContentView
        {
            get;
        }

        protected ImageView SliderBgImageView
        {
            get { return FindViewById<ImageView>(Resource.Id.ReadSeekBarContainerBG); }
        }

        protected ImageView ReadBackgroundImageView
        {
            get { return FindViewById<ImageView>(Resource.Id.readBackground); }
        }

        protected ReadPopup Popup
        {
            // Creates the popup on first access and hooks its events exactly once; the other
            // members use _popup with null checks, so Dismiss, PressBack and UpdateState calls do
            // nothing until something has read this property.
            get
            {
                if (_popup == null)
                {
                    _popup = new ReadPopup(this);
                    AddPopupAction();
                }

                return _popup;
            }
        }

        protected ViewGroup TopLayout
        {
            get { return FindViewById<ViewGroup>(Resource.Id.topLayout); }
        }

        protected ViewGroup TopBar
        {
            get { return FindViewById<ViewGroup>(Resource.Id.topBar); }
        }

        protected ImageButton BackBtn
        {
            get { return FindViewById<ImageButton>(Resource.Id.btnBack); }
        }

        protected ImageButton TocBtn
        {
            get { return FindViewById<ImageButton>(Resource.Id.btnToc); }
        }

        protected ImageButton SettingsBtn
        {
            get { return FindViewById<ImageButton>(Resource.Id.btnSettings); }
        }

        protected CustomTextView BookTitle
        {
            get { return FindViewById<CustomTextView>(Resource.Id.bookTitle); }
        }

        protected CustomTextView BookAuthor
        {
            get { return FindViewById<CustomTextView>(Resource.Id.bookAuthor); }
        }

        protected CustomTextView BookChapter
        {
            get { return FindViewById<CustomTextView>(Resource.Id.ChapterText); }
        }

        protected CustomTextView BookPosInChapter
        {
            get { return FindViewById<CustomTextView>(Resource.Id.ProgressText); }
        }

        protected TextView BookPosPageNum
        {
            get { return FindViewById<TextView>(Resource.Id.PaginaText); }
        }

        protected ViewGroup Bottom
        {
            get { return FindViewById<ViewGroup>(Resource.Id.bottomLayout); }
        }

        protected SeekBar SeekProgress
        {
            get { return FindViewById<SeekBar>(Resource.Id.seekProgress); }
        }

        protected ImageView SeekProgressBg
        {
            get { return FindViewById<ImageView>(Resource.Id.ReadSeekBarContainerBG); }
        }

        protected RelativeLayout ReadSeekBarContainer
        {
            get { return FindViewById<RelativeLayout>(Resource.Id.ReadSeekBarContainer); }
        }

        protected ViewGroup SeekProgressContainer
        {
            get { return FindViewById<ViewGroup>(Resource.Id.SeekProgressContainer); }
        }

        protected LinearLayout TopButtonContener
        {
            get { return FindViewById<LinearLayout>(Resource.Id.TopButtonContener); }
        }

        protected View RootView
        {
            get { return FindViewById<View>(Resource.Id.readRootLayout); }
        }

        protected BookTocFragment TocFragment
        {
            get
            {
                return SupportFragmentManager.FindFragmentByTag("BookTocFragment") as BookTocFragment;
            }
        }

        protected bool IsTocFragmentVisible
        {
            get
            {
                // Returns false when the fragment manager is not there yet, for example during
                // early lifecycle calls.
                if (SupportFragmentManager == null)
                    return false;
                // Uses the same tag as ToggleTocView; a found fragment counts as visible unless it
                // has been detached.
                Fragment frag = SupportFragmentManager.FindFragmentByTag("BookTocFragment") as Fragment;
                return frag != null && !frag.IsDetached;
            }
        }

        protected bool PopupIsShowing
        {
            get
            {
                bool ret = false;
                // Asking a popup whose window or native peer is already gone can throw; either
                // exception is treated as not showing.
                try
                {
                    ret = _popup?.IsShowing ?? false;
                }
                catch (ArgumentException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                return ret;
            }
        }

        protected Color nightTextColor;
        protected Color dayTextColor;

        /// <summary>
        /// Subclasses can override this to inflate another layout, but it must still contain the
        /// view ids the properties above look up.
        /// </summary>
        protected virtual int Layout
        {
            get { return Resource.Layout.readActivity; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            //Don't show notification bar and keep the screen on
            if(!DeviceHardwareUtils.IsInkBook)
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen);
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }

            // These models skip the block above but still get full-screen mode; they do not get
            // the keep-screen-on flag.
            if (DeviceHardwareUtils.IsInkBookExplore
                || DeviceHardwareUtils.IsInkBookCalypso
                || DeviceHardwareUtils.IsInkBookFocus
                || DeviceHardwareUtils.IsInkBookPrimeHD
                || DeviceHardwareUtils.IsInkBookCalypsoPlus
                || DeviceHardwareUtils.IsInkBookLumos
                || DeviceHardwareUtils.IsInkBookClassic2)
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            external = Intent.Action == Intent.ActionView;
            // Subscribed before base.OnCreate, which may raise the import event, and removed again
            // in OnDestroy.
            OnImportSucceed += OnItemImported;
            base.OnCreate(bundle);

            // Without the app event loop the reader cannot work, so the splash screen is started
            // with the original intent under the "reader" extra and this instance finishes.
            // initialized stays false, and none of the views below are created.
            if (MainEventLoop.AppEventLoop == null)
            {
                Log.Warning(this, "Initialize event loop");

                Intent intent = new Intent(this, typeof(SplashActivity));
                intent.PutExtra("reader", Intent);
                StartActivityForResult(intent, 1);
                Finish();
                return;
            }

            initialized = true;

            // The orientation is requested before the layout is inflated, so a configuration
            // change does not throw away a fully built screen.
            adjustScreenOrientation();

            SetContentView(Layout);

            BackBtn.Click += ButtonBack_Click;
            SettingsBtn.Click += ButtonFont_Click;
            TocBtn.Click += TocBtn_Click;
            SeekProgress.SetOnSeekBarChangeListener(this);

            // The colours must be read before NightMode below runs, because it applies them to the
            // title and author.
            nightTextColor = new Color(ResourcesCompat.GetColor(Resources, Resource.Color.read_night_text, null));
            dayTextColor = new Color(ResourcesCompat.GetColor(Resources, Resource.Color.read_day_text, null));
            
            NightMode(Config.Instance.ViewerSettings.Mode == ViewerMode.NIGHT);
            // Calling this last makes the screen start with the menu hidden; if the layout shows
            // the menu containers, they fade and slide out.
            HideBookMenu();
        }

		private void TocBtn_Click(object sender, EventArgs e)
		{
			ToggleTocView();
		}

		public virtual void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
		{
			// The progress value is updated on every change; the chapter and page texts are only
			// refreshed while the seek bar is on screen.
			SetProgressValue();
			if (SeekProgress.Visibility == ViewStates.Visible)
				setupSeekerTexts();
		}

        protected abstract void setupSeekerTexts();

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
            
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            // Navigation happens only when the finger lifts, not on each progress step during a
            // drag.
            OnSeekToPage(seekBar);
        }

        protected virtual void OnSeekToPage(SeekBar seekBar)
        {
            // Maps seek bar progress to a zero-based page: progress 0 and 1 both go to page 0, and
            // progress 37 goes to page 36. With Max 0 and progress 0, curPage equals Max and is
            // lowered to -1 before GoToPage.
            int curPage = seekBar.Progress == 0 ? 0 : seekBar.Progress - 1;
            if (curPage == seekBar.Max)
                curPage--;

            GoToPage(curPage);
        }

        protected override void OnDestroy()
        {
            // The teardown below checks for null, because an instance that left OnCreate early
            // through the splash path never inflated its layout or created the popup.
            base.OnDestroy();
            restoreSettings();
            RemovePopupAction();
            // The popup is dismissed before it is disposed, and the field is cleared so
            // PopupIsShowing and the other members see no popup.
            _popup?.Dismiss();
            _popup?.Dispose();
            _popup = null;
            OnImportSucceed -= OnItemImported;
            SeekProgress?.SetOnSeekBarChangeListener(null);
            if (BackBtn != null)
                BackBtn.Click -= ButtonBack_Click;
            if (SettingsBtn != null)
                SettingsBtn.Click -= ButtonSettings_Click;
            if (TocBtn != null)
                TocBtn.Click -= TocBtn_Click;
        }

        internal abstract void GoToPage(int page);

        protected override void OnResume()
        {
            base.OnResume();
            // An app-wide flag set only between resume and pause, so other code can tell whether a
            // reader screen is in the foreground.
            RalmetraApplication.IsReadActivityActive = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            RalmetraApplication.IsReadActivityActive = false;
        }

        protected abstract void OnItemImported(VersionInfo version);
        
        public virtual void GoToChapter(TableOfContentsItem it)
        {
            // Here the base only closes the table of contents, which is open when a chapter is
            // chosen; subclasses move to the chapter.
            ToggleTocView();
        }

        protected virtual void ToggleTocView()
        {
            // Toggles between three states: no fragment yet, so add it under the shared tag;
            // detached, so attach it again; attached, so detach it. Detaching keeps the fragment,
            // so reopening does not rebuild it.
            BookTocFragment frag = TocFragment;
            var trans = SupportFragmentManager.BeginTransaction();
            if (frag == null)
            {
                frag = new BookTocFragment();
                trans.Add(Resource.Id.TocFragmentLayout, frag, "BookTocFragment");
            }
            else if (TocFragment.IsDetached)
            {
                trans.Attach(TocFragment);
            }
            else
            {
                trans.Detach(TocFragment);
            }

            trans.Commit();

            // An open table of contents and the settings popup are not meant to be shown at once,
            // so the popup is closed.
            if (IsTocFragmentVisible)
                _popup?.Dismiss();
        }

        public abstract List<TableOfContentsItem> GetToc();

        public abstract Bitmap GetCover();

        public abstract VersionInfo GetVersionInfo();

        public abstract void GoToPosition(long position);

        public abstract void HideToc();

        public abstract void DeleteBookmark(IBookmark bookmark);

        public abstract void DeleteQuote(IQuote quote);

        protected virtual void OnSeekProgressVisibilityChanged(bool visible)
        {
        }

        protected virtual void OnSeekProgressVisibilityChanging(bool toVisible)
        {
        }

        protected virtual void ToggleBookMenu(bool hide)
        {
            // Showing is refused while the table of contents is open; hiding always runs.
            if (hide)
            {
                HideBookMenu();
            }
            else if(!IsTocFragmentVisible)
            {
                ShowBookMenu();
            }
        }

        protected void ShowBookMenu()
        {
            // Each part is only animated when its visibility actually changes, so repeated calls
            // do not restart the animations.
            if (ReadSeekBarContainer.Visibility != ViewStates.Visible)
            {
                ReadSeekBarContainer.SetParentAndChildrenEnabled(true);
                Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.fadein);
                anim.AnimationEnd += (s, e) => 
                {
                    // The seek bar is enabled only when the fade-in ends, so a touch during the
                    // animation cannot start a seek.
                    SeekProgress.Enabled = true;
                    ReadSeekBarContainer.ClearAnimation();
                    OnSeekProgressVisibilityChanged(true);
                };
                ReadSeekBarContainer.StartAnimation(anim);
                // The changing hook fires before the visibility is set, while the changed hook
                // fires only from the animation-end handler.
                OnSeekProgressVisibilityChanging(true);
                ReadSeekBarContainer.Visibility = ViewStates.Visible;
            }

            if (TopLayout.Visibility != ViewStates.Visible)
            {
                TopLayout.SetParentAndChildrenEnabled(true);
                Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.slide_in_from_top);
                anim.AnimationEnd += (s, e) => 
                {
                    TopLayout.ClearAnimation();
                };
                TopLayout.StartAnimation(anim);
                TopLayout.Visibility = ViewStates.Visible;
            }

            // When the resource says full-screen mode has space to spare (false), the author line
            // is hidden while the menu is open.
            if (!Resources.GetBoolean(Resource.Boolean.lack_of_space_in_full_screen) && BookAuthor != null)
                BookAuthor.Visibility = ViewStates.Gone;

            // On devices without a touch screen, focusing the back button lets key navigation
            // start in the top bar.
            if (!DeviceHardwareUtils.IsTouchScreen)
                BackBtn.RequestFocus();

            _menuVisible = true;
        }

        protected void HideBookMenu()
        {
            // An open settings popup is closed along with the menu.
            if (PopupIsShowing)
                _popup?.Dismiss();

            if (ReadSeekBarContainer.Visibility == ViewStates.Visible)
            {
                ReadSeekBarContainer.SetParentAndChildrenEnabled(false);
                Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.fadeout);
                anim.AnimationEnd += (s, e) =>
                {
                    SeekProgress.Enabled = false;
                    ReadSeekBarContainer.ClearAnimation();
                    OnSeekProgressVisibilityChanged(false);
                };
                ReadSeekBarContainer.StartAnimation(anim);
                OnSeekProgressVisibilityChanging(false);
                // Invisible rather than Gone, so the container keeps its place in the layout while
                // hidden.
                ReadSeekBarContainer.Visibility = ViewStates.Invisible;
            }

            if (TopLayout.Visibility == ViewStates.Visible)
            {
                TopLayout.SetParentAndChildrenEnabled(false);
                Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.slide_out_from_top);
                anim.AnimationEnd += (s, e) =>
                {
                    TopLayout.ClearAnimation();
                };

                TopLayout.StartAnimation(anim);
                TopLayout.Visibility = ViewStates.Invisible;
            }

            _menuVisible = false;
        }

        protected virtual void ProcessBackPress()
        {
            // Both steps can run in one press: the table of contents is closed, and then any open
            // popup gets the back press.
            if (IsTocFragmentVisible)
            {
                ToggleTocView();
            }

            if (PopupIsShowing)
                _popup?.PressBack();
        }

        protected virtual bool CanExit()
        {
            // Exiting is allowed only when neither the table of contents nor the settings popup is
            // open.
            bool ret = !IsTocFragmentVisible;
            try
            {
                ret = ret && !PopupIsShowing;
            }
            catch (ArgumentException)
            {

            }
            return ret;
        }

        protected virtual void ButtonBack_Click(object sender, EventArgs e)
        {
            // A back press closes open overlays first; the activity only finishes once nothing is
            // left open.
            if (CanExit())
            {
                Finish();
            }
            else
            {
                ProcessBackPress();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, Intent data)
        {
            // Request code 13 matches the one used by StartSettingsActivity; other results go only
            // to the base class.
            if (requestCode == 13)
            {
                AdjustSettings(data);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected void ButtonSettings_Click(object sender, EventArgs e)
        {
            StartSettingsActivity();
        }

        private void StartSettingsActivity()
        {
            Intent intent = new Intent(this, typeof(SettingsActivity));
            intent.SetAction("settingsType");
            // These extras ask the settings screen for its first settings section, with the login
            // option hidden.
            intent.PutExtra("settingsValue", 0);
            intent.PutExtra("hide_login", true);
            StartActivityForResult(intent, 13);
        }

        /// <summary>
        /// Each boolean extra is a change flag from the settings screen, and each one calls the
        /// matching subclass update. Returns true only when an orientation change is still pending;
        /// in that case every other update is skipped. OnActivityResult does not use the return
        /// value.
        /// </summary>
        protected virtual bool AdjustSettings(Intent data)
        {
            // The settings screen gives no data when nothing changed.
            if (data == null)
                return false;

            // When adjustScreenOrientation reports that the current configuration does not yet
            // match the chosen orientation, the activity is expected to be rebuilt, so the
            // remaining updates would be wasted.
            bool restart = data.GetBooleanExtra("settingsOrientation", false);
            if (restart)
            {
                if (adjustScreenOrientation())
                    return true;
            }

            // The flag tells that night mode was switched, on or off; the stored mode tells which.
            bool nightMode = data.GetBooleanExtra("settingsNightMode", false);
            if (nightMode)
            {
                ChangeViewerMode(Config.Instance.ViewerSettings.Mode);
            }

            // Either the position or the title setting changing leads to one title bar refresh.
            if (data.GetBooleanExtra("settingsShowPosition", false) || data.GetBooleanExtra("settingsShowTitle", false))
            {
                UpdateTitleBar();
            }

            // A font name change is also handled by ChangeFontSize, not ChangeFontFamily.
            if (data.GetBooleanExtra("settingsFontSize", false)
                || data.GetBooleanExtra("settingsFontName", false))
            {
                ChangeFontSize();
            }

            if (data.GetBooleanExtra("settingsLineSpacing", false))
            {
                UpdateLineSpacing();
            }

            if (data.GetBooleanExtra("settingsMargins", false)
                || data.GetBooleanExtra("settingsMarginsSide", false))
            {
                UpdateMargins();
            }

            return false;
        }

        protected abstract void ChangeFontSize();

        protected abstract void ChangeFontFamily();

        protected abstract void ChangeFontWeight();

        protected abstract void UpdateLineSpacing();

        protected abstract void UpdateTitleBar();

        protected abstract void UpdateMargins();

        protected virtual bool ChangeViewerMode(ViewerMode newMode)
        {
            // The base only switches the colours and background and always reports success;
            // subclasses can also restyle the book content.
            NightMode(newMode == ViewerMode.NIGHT);
            return true;
        }

        protected void ButtonFont_Click(object sender, EventArgs e)
        {
            ToggleSettingsPopup();
        }

        protected void ToggleSettingsPopup()
        {
            // The settings button acts as a toggle: it closes an open popup, otherwise it shows
            // it.
            if (PopupIsShowing)
                _popup?.Dismiss();
            else
                ShowSettingsPopup();
        }

        protected void ShowSettingsPopup()
        {
            int padding = Resources.GetDimensionPixelSize(Resource.Dimension.popup_padding);
            // Passes the root view, 0, the padding and the decor view height less three paddings.
            // With a 16 px padding and a 1920 px decor view, the last value is 1872.
            Popup.Show(RootView, 0, padding
                        , Window.DecorView.Height - 3 * padding);
        }

        protected bool adjustScreenOrientation()
        {
            // A fixed orientation from the viewer settings is requested here. The return value is
            // true while the resource configuration still reports the other orientation, meaning
            // the change has not been applied yet.
            if (Config.Instance.ViewerSettings.Orientation != ViewerOrientation.AUTO)
            {
                originalScreenOrientation = RequestedOrientation;
                Log.Verbose(this, "current screen orientation = {0}", originalScreenOrientation);

                var destOrientation = Config.Instance.ViewerSettings.Orientation.ToAndroidOrientation();
                if (destOrientation != originalScreenOrientation)
                {
                    Log.Warning(this, "set dest orientation to {0}", destOrientation);
                    RequestedOrientation = destOrientation;
                }
                return Resources.Configuration.Orientation != Config.Instance.ViewerSettings.Orientation.ToAndroidResOrientation();
            }
            else
            {
                // In automatic mode the lock is released and no restart is reported.
                RequestedOrientation = ScreenOrientation.Unspecified;
                return false;
            }
        }

        protected void restoreSettings()
        {
        }

        protected virtual void SetProgressValue()
        {
        }

        protected void SetChapterAndPaginaVisibility()
        {
        }

        #region popup

        /// <summary>
        /// Called only from the Popup getter right after the popup is created; RemovePopupAction in
        /// OnDestroy detaches the same four handlers.
        /// </summary>
        private void AddPopupAction()
        {
            if (_popup != null)
            {
                _popup.OnFontSizeChange += Popup_FontSizeChange;
                _popup.OnFontWeightChange += Popup_OnFontWeightChange;
                _popup.OnFontChange += Popup_OnFontChange;
                _popup.OnAdvancedSettingsRequest += Popup_OnAdvancedSettingsRequests;
            }
        }

		private void RemovePopupAction()
		{
			if (_popup != null)
			{
				_popup.OnFontSizeChange -= Popup_FontSizeChange;
				_popup.OnFontWeightChange -= Popup_OnFontWeightChange;
				_popup.OnFontChange -= Popup_OnFontChange;
				_popup.OnAdvancedSettingsRequest -= Popup_OnAdvancedSettingsRequests;
			}
		}

        /// <summary>
        /// Opens the full settings screen and closes the popup so it is not left over the reader on
        /// return.
        /// </summary>
        private void Popup_OnAdvancedSettingsRequests()
        {
            StartSettingsActivity();
            _popup?.Dismiss();
        }

        /// <summary>
        /// The popup's arguments are not passed on; each handler simply calls the matching subclass
        /// update.
        /// </summary>
        private void Popup_FontSizeChange(bool big)
        {
            ChangeFontSize();
        }

        private void Popup_OnFontChange(Font obj)
        {
            ChangeFontFamily();
        }

        private void Popup_OnFontWeightChange(bool obj)
        {
            ChangeFontWeight();
        }

        #endregion

        protected virtual void NightMode(bool mode, bool updateBookViewer = true)
        {
            // Marshalled to the UI thread because it touches views and may be called from
            // elsewhere. The gradient setting and the mode together pick one of four background
            // drawables.
            RunOnUiThread(() =>
            {
                if (Config.Instance.ViewerSettings.UseBackgroundGradient)
                    ReadBackgroundImageView.SetImageDrawable(mode ? ReadBackgroundNM : ReadBackground);
                else
                    ReadBackgroundImageView.SetImageDrawable(mode
                            ? ReadBackgroundNMWithoutGradient
                            : ReadBackgroundWithoutGradient);

                BookTitle.SetTextColor(mode ? nightTextColor : dayTextColor);
                if (BookAuthor != null)
                    BookAuthor.SetTextColor(mode ? nightTextColor : dayTextColor);
                
                // Lets an existing popup redraw for the new mode; nothing happens if it was never
                // created.
                _popup?.UpdateState();
            });
        }

        /// <summary>
        /// Each of these getters loads a new drawable from resources every time it is read; nothing
        /// is cached.
        /// </summary>
        private Drawable ReadBackgroundNM
        {
            get { return ResourcesCompat.GetDrawable(Resources, Resource.Drawable.read_tlo_nm, null); }
        }

        private Drawable ReadBackgroundNMWithoutGradient
        {
            get { return ResourcesCompat.GetDrawable(Resources, Resource.Drawable.read_tlo_nm_bez_ramki, null); }
        }

        private Drawable ReadBackground
        {
            get { return ResourcesCompat.GetDrawable(Resources, Resource.Drawable.read_tlo_d, null); }
        }

        private Drawable ReadBackgroundWithoutGradient
        {
            get { return ResourcesCompat.GetDrawable(Resources, Resource.Drawable.read_tlo_d_bez_ramki, null); }
        }
    }
}
