/*
 * Hosts the settings screen as a ViewPager of setting fragments, with a Switch row of buttons to
 * move between the tabs. The current tab is kept in _settingsType. It comes from the saved bundle,
 * or from the intent when the action equals INTENT_SETTINGS_TYPE, and it is written back in
 * OnSaveInstanceState. The pager and its buttons are rebuilt on every resume and on logout. Back
 * goes through ExitSettings, which applies pending audiobook changes and, when the screen was
 * opened with that action, sets the activity result from the open tab's fragment. ChangeCountry
 * resolves a country-specific server in the background and then updates the configuration, guarded
 * by a progress dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Adapters;
using Ralmetra.Controls;
using Android.Support.V4.App;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model.Settings;
using System.Threading.Tasks;
using Android.Views;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Configuration;
using Ralmetra.Reader.Utils.Import;
using Ralmetra.Utils;
using System;
using Android.Support.V4.View;
using Ralmetra.Activities.Audio;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Fragments;
using Switch = global::Ralmetra.Controls.Switch;

namespace Ralmetra.Activities
{
    [Activity(Name="ralmetra.activities.SettingsActivity")]
    public class SettingsActivity : RxBaseActivity<ISettingsViewModel>
    {
        /// <summary>
        /// Bundle key under which the current tab's int value is saved and restored.
        /// </summary>
        internal const string CURRENT_TAB = "currentTab";
        /// <summary>
        /// Zmienna typu intencji.
        /// </summary>
        internal const string INTENT_SETTINGS_TYPE = "settingsType";
        /// <summary>
        /// Ustawienie aktualne na wejście do okna w formie enumeataria.
        /// </summary>
        internal const string INTENT_SETTINGS_VALUE = "settingsValue";
        internal const string INTENT_FONT_SIZE = "settingsFontSize";
        internal const string INTENT_FONT_NAME = "settingsFontName";
        internal const string INTENT_MARGINS = "settingsMargins";
        internal const string INTENT_SIDE_MARGINS = "settingsMarginsSide";
        internal const string INTENT_NIGHT_MODE = "settingsNightMode";
        internal const string INTENT_ALIGN = "settingsAlign";
        internal const string INTENT_LINE_SPACING = "settingsLineSpacing";
        internal const string INTENT_SCREEN_TIMEOUT = "settingsScreenTimeout";
        internal const string INTENT_SCREEN_ORIENTATION = "settingsOrientation";
        internal const string INTENT_SCREEN_BRIGHTNESS = "settingsBrightness";
        internal const string INTENT_SHOW_TITLE = "settingsShowTitle";
        internal const string INTENT_SHOW_POSITION = "settingsShowPosition";
        internal const string INTENT_COLUMN_COUNT = "settingsColumnCount";
        internal const string INTENT_VOLUME_CTRL = "settingsVolumeCtrl";
        internal const string INTENT_SHOW_TIME_TILL_CHAPTER_END = "settingsShowTimeTillChapterEnd";
        internal const string INTENT_EINK_FULL_REFRESH = "settingsEinkFullRefresh";
        internal const string INTENT_USE_SYSTEM_BRIGHTNESS = "settingsUseSystemBrightness";
        internal const string INTENT_USE_BACKGROUND_GRADIENT = "settingsUseBackgroundGradient";
        public const string HideLoginExtra = "hide_login";

        /// <summary>
        /// _intentValue is the tab asked for by the intent. _settingsType is the tab in use, and
        /// its int value is passed both to the pager and to the switch buttons.
        /// </summary>
        private SettingsType _intentValue;
        private SettingsType _settingsType;
        private bool _isAudiobooksButtonShow;

        private Switch SwitchButtons
        {
            get { return FindViewById<Switch>(Resource.Id.switch_buttons); }
        }

        private CustomViewPager ViewPager
        {
            get { return FindViewById<CustomViewPager>(Resource.Id.viewpager); }
        }

        /// <summary>
        /// Looked up by fragment tag on every access.
        /// </summary>
        protected SettingsTopBar SettingsTopBarFragment
        {
            get { return SupportFragmentManager.FindFragmentByTag("SettingsTopBarFragment") as SettingsTopBar; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A saved bundle takes priority over the intent. Here -1 means no tab was saved, and
            // _settingsType then stays at default(SettingsType).
            if (bundle != null)
            {
                int savedTab = bundle.GetInt(CURRENT_TAB, -1);
                if (savedTab != -1)
                {
                    _settingsType = (SettingsType)savedTab;
                }
            }
            else if (INTENT_SETTINGS_TYPE == Intent.Action)
            {
                // The extra is read only for this intent action, and it defaults to Ebooks when it
                // is missing.
                _intentValue = (SettingsType)Intent.Extras.GetInt(INTENT_SETTINGS_VALUE, (int) SettingsType.Ebooks);
                _settingsType = _intentValue;
            }

            // _initialized is inherited. When it is false, OnCreate returns before the layout,
            // view model and pager are set up.
            if (!_initialized)
            {
                return;
            }

            SetContentView(Resource.Layout.activity_settings);
            ViewModel = IoCContainer.Instance.Resolve<ISettingsViewModel>();

            InitializeViewPager();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // InitializeViewPager adds buttons each time it runs, so they are cleared first.
            // Without this, every resume would append another set of buttons.
            SwitchButtons.ClearButtons();
            InitializeViewPager();
        }

        /// <summary>
        /// Builds a new adapter each time, and the order of the type list sets the page positions.
        /// With audio options there are three pages (book, audiobook, account); without them there
        /// are two (book, account).
        /// </summary>
        private void InitializeViewPager()
        {
            if (Config.Instance.CanAudioOptionsBeShown())
            {
                _isAudiobooksButtonShow = true;
                ViewPager.Adapter = new ViewPagerAdapter(this, this.SupportFragmentManager,
                                                         new List<Type>
                                                             {
                                                                 typeof (BookSettingsFragment),
                                                                 typeof (AudiobookSettingsFragment),
                                                                 typeof(AccountFragment)
                                                             });
                // The off-screen limit covers every page, so the ViewPager keeps all page
                // fragments alive. This is what lets the lookups by type in
                // SupportFragmentManager.Fragments find them.
                ViewPager.OffscreenPageLimit = 3;

                SwitchButtons.AddButton(StringResources.SwitchButtonEbooks,
                                    (o, e) => { SwitchToTab(SettingsType.Ebooks); }, true);
                SwitchButtons.AddButton(StringResources.SwitchButtonAudiobooks,
                                    (o, e) => { SwitchToTab(SettingsType.Audiobooks); }, true);
                SwitchButtons.AddButton(StringResources.SwitchButtonAccount,
                                    (o, e) => { SwitchToTab(SettingsType.Account);}, true);
            }
            else
            {
                _isAudiobooksButtonShow = false;
                ViewPager.Adapter = new ViewPagerAdapter(this, this.SupportFragmentManager,
                                                         new List<Type>
                                                             {
                                                                 typeof (BookSettingsFragment),
                                                                 typeof(AccountFragment)
                                                             });
                ViewPager.OffscreenPageLimit = 2;
                SwitchButtons.AddButton(StringResources.SwitchButtonEbooks,
                                    (o, e) => { SwitchToTab(SettingsType.Ebooks); }, true);
                SwitchButtons.AddButton(StringResources.SwitchButtonAccount,
                                    (o, e) => { SwitchToTab(SettingsType.Account); }, true);
            }

            // Selects the switch button for the current tab, using the same int value that
            // SwitchToTab gives the pager.
            SwitchButtons.Initialize((int)_settingsType, true);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Request code 15 brings back a location in data.DataString, which is passed to the
            // AudiobookSettingsFragment. The result code is not checked.
            if (requestCode == 15)
            {
                // Fragments may be null. The null-conditional then yields null, the pattern match
                // fails, and nothing happens; a null data is skipped the same way.
                var fragment = SupportFragmentManager.Fragments?.FirstOrDefault(item => item.GetType() == typeof(AudiobookSettingsFragment));
                if (fragment is AudiobookSettingsFragment settingFragment && data != null)
                {
                    settingFragment.SetAudioLocation(data.DataString);
                }
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private void SwitchToTab(SettingsType settingsType)
        {
            // Records the tab first, so that Back and state saving both see it. The page change is
            // not animated.
            _settingsType = settingsType;
            ViewPager.SetCurrentItem((int)settingsType, false);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // For example, if the user is on the Account tab, its int value is stored here and
            // restored in OnCreate.
            outState.PutInt(CURRENT_TAB, (int)_settingsType);
            base.OnSaveInstanceState(outState);
        }

        public void ExitSettings()
        {
            // The activity result is set only when the screen was opened with the
            // INTENT_SETTINGS_TYPE action.
            if (Intent.Action == INTENT_SETTINGS_TYPE)
            {
                // While audio is playing and another tab is open, audiobook changes are still
                // applied before leaving.
                if (IoCContainer.Instance.Resolve<IRalmetraPlaybackService>().IsPlaying() && _settingsType != SettingsType.Audiobooks)
                {
                    CheckAudiobookSettingsChanges();
                }

                switch (_settingsType)
                {
                    case SettingsType.Ebooks:
                        var fragment = SupportFragmentManager.Fragments?.FirstOrDefault(item => item.GetType() == typeof(BookSettingsFragment));
                        // If the book fragment is found and returns an Intent of changes, that
                        // Intent becomes the result data. A missing fragment or a null return
                        // gives Canceled instead.
                        var changes = (fragment as ISaveSettings)?.GetChanges();
                        if (changes != null)
                        {
                            SetResult(Result.Ok, changes);
                        }
                        else
                        {
                            SetResult(Result.Canceled);
                        }
                        break;
                    case SettingsType.Audiobooks:
                        // The returned Intent is not used here; the result is Ok with no data.
                        CheckAudiobookSettingsChanges();
                        SetResult(Result.Ok, null);
                        break;
                    default:
                        SetResult(Result.Ok, null);
                        break;
                }
            }
            else if (IoCContainer.Instance.Resolve<IRalmetraPlaybackService>().IsPlaying())
            {
                CheckAudiobookSettingsChanges();
            }

            // Calls the base OnBackPressed directly, because this class's own override calls
            // ExitSettings and would loop forever.
            base.OnBackPressed();
        }

        /// <summary>
        /// Calls GetChanges on the audiobook fragment and discards what it returns, so only the
        /// call's effects on that fragment matter.
        /// </summary>
        private void CheckAudiobookSettingsChanges()
        {
            var fragment = SupportFragmentManager.Fragments?.FirstOrDefault(item => item.GetType() == typeof(AudiobookSettingsFragment));
            (fragment as ISaveSettings)?.GetChanges();
        }

        public override void OnBackPressed()
        {
            ExitSettings();
        }

        /// <summary>
        /// Rebuilds the buttons and the pager, so CanAudioOptionsBeShown is checked again after
        /// logout.
        /// </summary>
        public override void OnLogout()
        {
            SwitchButtons.ClearButtons();
            InitializeViewPager();
        }

        public void ChangeCountry(Country country)
        {
            // Marshalled to the UI thread so that this method can be called from any thread.
            RunOnUiThread(() => DialogService.ShowProgressDialog(StringResources.CountryChangeProgressTitle,
                                                  StringResources.CountryChangeProgressMessage));

            // StartNew with an async lambda runs as fire-and-forget: nothing awaits it, so every
            // failure is handled inside the lambda.
            Task.Factory.StartNew(async () =>
            {
                bool error = false;
                try
                {
                    // Asks the resolver service, authenticated with basic credentials from
                    // BaseActivity members, for the server that serves the country's ISO code.
                    var response = await ((Ralmetra.Api.Auth.Interfaces.IResolverApi)new Ralmetra.Api.Auth.Client.ResolverClient(ResolverClientUrl)
                        .WithBasicAuthentication(ResolverClientUserName, ResolverClientPassword))
                        .ResolveCountry(CountryConvert.ToISOCode(country));
                    if (response != null)
                    {
                        // Shelves are cleared and the new server and country are stored before the
                        // notification goes out, so anything that listens for the change already
                        // sees the new configuration.
                        ShelfManager.RemoveAllFragments();
                        Configurator.SetServerConfig(new ServerSettings(ServerConfigType.RalmetraCountrySpecific, response.BaseAddress));
                        Config.Instance.Country = CountryConvert.ToISOCode(country);
                        CountryLocator.NotifyCountryChange(country);
                    }
                    else
                    {
                        // A null response counts as a failure, just like an exception does.
                        error = true;
                    }
                }
                catch (System.Exception e)
                {
                    Core.Utils.Diag.Log.Warning(this, $"Unable to resolve country : {e}");
                    error = true;
                }
                finally
                {
                    // The progress dialog is hidden on every path, including errors, before any
                    // error message is shown.
                    RunOnUiThread(() => DialogService.HideProgressDialog(null));
                }
                if (error)
                {
                    // The error dialog appears only after the progress dialog has been hidden.
                    RunOnUiThread(() => DialogService.ShowMessageDialog(StringResources.CountryChangeCommonError, StringResources.Ok));
                }

            });
        }
    }
}
