/*
 * Shows the account part of settings: which sign-in, sign-out, change-password, link-account and
 * buy-pages controls appear, who is signed in, the remaining page count, the country picker and
 * the background sync toggle. Each control getter does a fresh lookup on the fragment's View, so
 * it yields null once the view is gone. OnViewCreated styles the buttons, runs LoadData, wires the
 * click handlers and subscribes to country changes, and OnDestroyView undoes the subscription and
 * the handlers. OnResume fills in localized captions, listens for unlimited-state updates until
 * OnPause, and reruns LoadData so visibility follows the current Config. Logout asks for
 * confirmation, calls the account service on a thread-pool thread, then resets the controls on the
 * UI thread.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.AudioServices;
using Ralmetra.Dialogs;
using Ralmetra.Helpers;
using Ralmetra.Model.Settings;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Sync;
using System.Reactive.Subjects;
using Ralmetra.Activities.Audio;
using Ralmetra.Core.Utils.Diag;
using Button = global::Android.Widget.Button;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// The view model is resolved in OnCreate, but the logic shown here reads Config and the
	/// container services directly.
	/// </summary>
	public class AccountFragment : RxBaseFragment<IAccountFragmentViewModel>
	{
		/// <summary>
		/// Suffix stripped from Play user names before display; for example "reader@play" is shown
		/// as "reader".
		/// </summary>
		private const string PlayLoginSuffix = "@play";

		/// <summary>
		/// Set in OnDestroy and checked by the logout success callback, which can reach the UI
		/// thread after the fragment is gone.
		/// </summary>
		private bool _isDestroyed;
		/// <summary>
		/// Handle for the country-change subscription made in OnViewCreated; it is disposed in
		/// OnDestroyView so updates stop reaching a view that no longer exists.
		/// </summary>
		private IDisposable _countryChangeSubscription;

		/// <summary>
		/// Like every control property below, this looks the view up again on each access and
		/// returns null when the fragment has no view.
		/// </summary>
		private ViewGroup LoginLayout
		{
			get { return View?.FindViewById<ViewGroup>(Resource.Id.login_layout); }
		}

		private Button LoginButton { get { return View?.FindViewById<Button>(Resource.Id.SettingsLoginButton); } }

		private Button LoginWithRalmetraButton
		{
			get { return View?.FindViewById<Button>(Resource.Id.SettingsLoginWithRalmetraButton); }
		}

		private Button LogoutButton { get { return View?.FindViewById<Button>(Resource.Id.SettingsLogoutButton); } }

		private CustomTextView LoggedAs { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsLoggedAs); } }

		private CustomTextView AppVersion { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsAppVersion); } }

		private CustomTextView RemainingPages { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsRemainingPages); } }

		private Button ChangePasswordButton { get { return View?.FindViewById<Button>(Resource.Id.SettingsChangePasswordButton); } }

		private Button LoginWithTalvoZoButton { get { return View?.FindViewById<Button>(Resource.Id.SettingsLoginWithTalvoZoButton); } }

		private RelativeLayout BuyWordsTalvoZoButton { get { return View?.FindViewById<RelativeLayout>(Resource.Id.SettingsBuyMoreWordsButton); } }

		private TextView BuyWordsTalvoZoButtonCaption1 { get { return View?.FindViewById<TextView>(Resource.Id.SettingsBuyMoreWordsButtonCaption1); } }

		private TextView BuyWordsTalvoZoButtonCaption2 { get { return View?.FindViewById<TextView>(Resource.Id.SettingsBuyMoreWordsButtonCaption2); } }

		private ToggleButton SynchronizeBg { get { return View?.FindViewById<ToggleButton>(Resource.Id.SettingsSynchronizeBg); } }

		private CustomTextView SettingsSynchronizeCaption { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsSynchronizeCaption); } }

		private CustomTextView SettingsSynchronizeBgCaption { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsSynchronizeBgCaption); } }

		private ViewGroup SettingsCountryLayout { get { return View?.FindViewById<ViewGroup>(Resource.Id.SettingsCountryLayout); } }

		private CustomTextView SettingsCountryCaption { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsCountryCaption); } }

		private CustomTextView SettingsCountryName { get { return View?.FindViewById<CustomTextView>(Resource.Id.SettingsCountryName); } }

		private Button SettingsCountryChange { get { return View?.FindViewById<Button>(Resource.Id.SettingsCountryChange); } }

		/// <summary>
		/// Dereferences Activity without a null check, so it is usable only while the fragment is
		/// attached.
		/// </summary>
		private RalmetraApplication RalmetraApplication { get { return (RalmetraApplication)Activity.Application; } }

		/// <summary>
		/// Services are resolved from the container on each access rather than cached in fields.
		/// </summary>
		private ICountryLocator CountryLocator { get { return IoCContainer.Instance.Resolve<ICountryLocator>(); } }

		private IBookShelfService ShelfManager { get { return IoCContainer.Instance.Resolve<IBookShelfService>(); } }

		private IActivationService ActivationService { get { return IoCContainer.Instance.Resolve<IActivationService>(); } }

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The view model comes from the container, so each created fragment gets whatever the
			// container returns for the interface.
			ViewModel = IoCContainer.Instance.Resolve<IAccountFragmentViewModel>();
		}

		public override View OnCreateView(
			LayoutInflater inflater,
			ViewGroup container,
			Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment framework adds the inflated view to the
			// container itself.
			return inflater.Inflate(Resource.Layout.SettingsFragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// One bold serif typeface is shared by all buttons and both buy-pages captions.
			var typeface = TypefaceManager.Get("DroidSerif-Bold.ttf");
			LoginButton.SetTypeface(typeface, TypefaceStyle.Bold);
			LoginWithTalvoZoButton.SetTypeface(typeface, TypefaceStyle.Bold);
			LoginWithRalmetraButton.SetTypeface(typeface, TypefaceStyle.Bold);
			LogoutButton.SetTypeface(typeface, TypefaceStyle.Bold);
			ChangePasswordButton.SetTypeface(typeface, TypefaceStyle.Bold);
			BuyWordsTalvoZoButtonCaption1.SetTypeface(typeface, TypefaceStyle.Bold);
			BuyWordsTalvoZoButtonCaption2.SetTypeface(typeface, TypefaceStyle.Bold);
			SettingsCountryChange.SetTypeface(typeface, TypefaceStyle.Bold);

			// The launching intent's hide_login extra hides the whole login section; LoadData
			// reads the same extra to skip the signed-in text.
			LoginLayout.Visibility = Activity.Intent.GetBooleanExtra("hide_login", false) ? ViewStates.Gone : ViewStates.Visible;

			AppVersion.Dispose();

			// LoadData runs before RegisterEvents, so its first setting of SynchronizeBg.Checked
			// happens with no CheckedChange handler attached. The LoadData call in OnResume comes
			// after the handler is attached, so there the handler writes SyncAuto back with the
			// value just read.
			LoadData();
			RegisterEvents();

			// SetCountryName posts its text change to the UI thread whatever scheduler delivers
			// the country.
			_countryChangeSubscription = CountryLocator.ObserveCountryChange().ObserveOn(ScheduleProvider.UiScheduler).Subscribe(country =>
			{
				SetCountryName(country);
			});
		}

		public override void OnDestroyView()
		{
			// Runs while the view still exists, so the control getters used by UnregisterEvents
			// still resolve.
			_countryChangeSubscription.Dispose();
			UnregisterEvents();
			base.OnDestroyView();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			_isDestroyed = true;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Added here and removed in OnPause, so each resume holds one subscription and page
			// counts refresh only while the fragment is in the foreground.
			SyncManager.Instance.OnReceivedUnlimitedUpdate += SyncManager_OnReceivedUnlimitedUpdate;
			SettingsSynchronizeCaption.Text = StringResources.SettingsSynchronize;
			SettingsSynchronizeBgCaption.Text = StringResources.SettingsSynchronizeBg;
			LoginButton.Text = StringResources.log_in;
			LoginWithTalvoZoButton.Text = StringResources.log_in;
			LoginWithRalmetraButton.Text = StringResources.LoginWithRalmetra;

			LogoutButton.Text = StringResources.log_out;
			ChangePasswordButton.Text = StringResources.ChangePassword;
			BuyWordsTalvoZoButtonCaption1.Text = StringResources.TalvoZoBuyAdditionalPages1;
			BuyWordsTalvoZoButtonCaption2.Text = StringResources.TalvoZoBuyAdditionalPages2;

			// The version string is formatted into the localized template.
			AppVersion.Text = string.Format(StringResources.SettingsAppVersion, RalmetraApplication.VersionString);

			SettingsCountryCaption.Text = StringResources.SettingsCountryHeader;
			SettingsCountryChange.Text = StringResources.SettingsChangeButton;

			// The country shown at resume comes from the ISO code stored in Config.
			SetCountryName(CountryConvert.FromISOCode(Config.Instance.Country));

			LoadData();
		}

		/// <summary>
		/// Maps the country stored in Config to a localized name. Only Poland and Germany have
		/// names; any other value shows the unknown-country text. The text is set through
		/// RunOnUiThread, and the null check covers a view that was destroyed before the posted
		/// action runs.
		/// </summary>
		private void SetCountryName(Country country)
		{
			string countryName = StringResources.CountryNameUnknown;

			switch (CountryConvert.FromISOCode(Config.Instance.Country))
			{
				case Country.Poland:
					countryName = StringResources.CountryNameLocalizedPoland;
					break;
				case Country.Germany:
					countryName = StringResources.CountryNameLocalizedGermany;
					break;
			}

			Activity?.RunOnUiThread(() =>
			{
				if (SettingsCountryName != null)
				{
					SettingsCountryName.Text = countryName;
				}
			});
		}

		/// <summary>
		/// Pairs with the subscription made in OnResume.
		/// </summary>
		public override void OnPause()
		{
			SyncManager.Instance.OnReceivedUnlimitedUpdate -= SyncManager_OnReceivedUnlimitedUpdate;
			base.OnPause();
		}

		/// <summary>
		/// Recomputes the visibility of the account controls from Config. Example: activated and
		/// signed in through Play only, the logout and link-Ralmetra buttons are visible, while
		/// login, change-password and the country layout are hidden.
		/// </summary>
		private void LoadData()
		{
			bool isActivated = Config.Instance.IsActivated;
			LoginButton.Visibility = isActivated ? ViewStates.Gone : ViewStates.Visible;
			LogoutButton.Visibility = isActivated ? ViewStates.Visible : ViewStates.Gone;
			// Change password is offered only for a plain Ralmetra login. Any partner login flag
			// hides it, even when the Ralmetra flag is also set.
			ChangePasswordButton.Visibility = isActivated && Config.Instance.IsLoggedInRalmetra && !Config.Instance.IsLoggedInPlus && !Config.Instance.IsLoggedInTalvoZo && !Config.Instance.IsLoggedInPlay && !Config.Instance.IsLoggedInSamsung ? ViewStates.Visible : ViewStates.Gone;

			// Linking a Ralmetra account is offered only when signed in through a partner and not
			// yet through Ralmetra.
			LoginWithRalmetraButton.Visibility = isActivated && !Config.Instance.IsLoggedInRalmetra && (Config.Instance.IsLoggedInPlay || Config.Instance.IsLoggedInSamsung || Config.Instance.IsLoggedInTalvoZo || Config.Instance.IsLoggedInPlus) ? ViewStates.Visible : ViewStates.Gone;
			// LoadData hides the TalvoZo login button in every case.
			LoginWithTalvoZoButton.Visibility = ViewStates.Gone;
			// The buy-pages button needs a known page count. A null RalmetraPagesLeft hides it.
			BuyWordsTalvoZoButton.Visibility = isActivated && Config.Instance.IsLoggedInTalvoZo && Config.Instance.RalmetraPagesLeft.HasValue ? ViewStates.Visible : ViewStates.Gone;

			// The country can be changed only while the app is not activated.
			SettingsCountryLayout.Visibility = Config.Instance.IsActivated ? ViewStates.Gone : ViewStates.Visible;

			// An intent action of settingsType runs after the rules above and hides all sign-in,
			// sign-out and country controls regardless of them.
			if (Activity.Intent.Action == "settingsType")
			{
				LoginButton.Visibility = ViewStates.Gone;
				LoginWithTalvoZoButton.Visibility = ViewStates.Gone;
				LoginWithRalmetraButton.Visibility = ViewStates.Gone;
				LogoutButton.Visibility = ViewStates.Gone;
				SettingsCountryLayout.Visibility = ViewStates.Gone;
			}

			// The signed-in text and page count are handled only when the login section itself is
			// shown.
			if (!Activity.Intent.GetBooleanExtra("hide_login", false))
			{
				LoggedAs.Visibility = Config.Instance.IsActivated ? ViewStates.Visible : ViewStates.Gone;
				if (Config.Instance.IsActivated)
				{
					var userName = Config.Instance.RalmetraUserName;
					// A null or empty Ralmetra user name falls back to the generic user name.
					if (string.IsNullOrEmpty(userName))
					{
						userName = Config.Instance.UserName;
					}

					if (Config.Instance.IsLoggedInRalmetra)
					{
						LoggedAs.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.SettingsLoggedAs, userName);
					}
					else if (Config.Instance.IsLoggedInPlay)
					{
						// The suffix is removed only when it is present; other Play names are
						// shown unchanged.
						if (userName.EndsWith(PlayLoginSuffix))
						{
							userName = userName.Substring(0, userName.Length - PlayLoginSuffix.Length);
						}
						LoggedAs.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.SettingsLoggedAs, userName);
					}
					else if (Config.Instance.IsLoggedInPlus)
					{
						LoggedAs.Text = StringResources.SettingsLoggedInPlus;
					}
					else if (Config.Instance.IsLoggedInSamsung)
					{
						// Samsung and TalvoZo show UserName directly, not the name resolved above
						// from RalmetraUserName.
						LoggedAs.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.SettingsLoggedAs, Config.Instance.UserName);
					}
					else if (Config.Instance.IsLoggedInTalvoZo)
					{
						LoggedAs.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.SettingsLoggedAs, Config.Instance.UserName);
					}
					// Page count and buy button are refreshed only for an activated account with
					// the login section shown.
					UpdateBuyWordsControls();
				}
			}

			// Reflects the stored auto-sync setting in the toggle.
			SynchronizeBg.Checked = Config.Instance.SyncSettings.SyncAuto;
		}

		private void RegisterEvents()
		{
			LoginButton.Click += LoginButton_Click;
			LogoutButton.Click += LogoutButton_Click;

			// The Ralmetra link button reuses the normal login flow.
			LoginWithRalmetraButton.Click += LoginButton_Click;
			LoginWithTalvoZoButton.Click += LoginWithTalvoZoButton_Click;
			ChangePasswordButton.Click += ChangePasswordButton_Click;
			BuyWordsTalvoZoButton.Click += BuyWordsTalvoZoButton_Click;
			SettingsCountryChange.Click += SettingsCountryChange_Click;
			// Writes the toggle state straight into the sync settings on every change, including
			// changes made by LoadData.
			SynchronizeBg.CheckedChange += (sender, e) =>
			{
				Config.Instance.SyncSettings.SyncAuto = SynchronizeBg.Checked;
			};
		}

		private void UnregisterEvents()
		{
			LoginButton.Click -= LoginButton_Click;
			LogoutButton.Click -= LogoutButton_Click;

			LoginWithRalmetraButton.Click -= LoginButton_Click;
			LoginWithTalvoZoButton.Click -= LoginWithTalvoZoButton_Click;
			ChangePasswordButton.Click -= ChangePasswordButton_Click;
			BuyWordsTalvoZoButton.Click -= BuyWordsTalvoZoButton_Click;
			SettingsCountryChange.Click -= SettingsCountryChange_Click;
		}

		/// <summary>
		/// Starts the purchase flow with WordsBuyRequest as the request code; the host must be a
		/// BaseActivity or the cast throws.
		/// </summary>
		private void BuyWordsTalvoZoButton_Click(object sender, EventArgs e)
		{
			((BaseActivity)Activity).StartUnlimitedPurchaseActivity(RequestCodes.WordsBuyRequest);
		}


		/// <summary>
		/// The host must be a BaseActivity or the cast throws.
		/// </summary>
		private void LoginWithTalvoZoButton_Click(object sender, EventArgs e)
		{
			((BaseActivity)Activity).LoginWithTalvoZo(true);
		}

		private void ChangePasswordButton_Click(object sender, EventArgs e)
		{
			DialogService.ShowPasswordPromptDialog();
		}

		private void LogoutButton_Click(object sender, EventArgs e)
		{
			LogOut();			
		}

		private void LoginButton_Click(object sender, EventArgs e)
		{
			LogIn();
		}

		/// <summary>
		/// Proceeds only on a positive dialog result with a country different from the stored one,
		/// so choosing the current country does nothing. If the shelf holds downloaded fragments, a
		/// yes/no warning must be confirmed first; otherwise the change goes straight to
		/// SettingsActivity.ChangeCountry.
		/// </summary>
		private void SettingsCountryChange_Click(object sender, EventArgs e)
		{
			DialogService.ShowChooseCountryDialog().Subscribe(result =>
			{
				if (result.DialogResult != DialogResult.Positive)
				{
					return;
				}

				var selectedCountry = result.Country;
				var settingsActivity = Activity as SettingsActivity;

				if (selectedCountry != CountryConvert.FromISOCode(Config.Instance.Country))
				{
					if (ShelfManager.HasDownloadedFragments)
					{
						DialogService.ShowMessageDialog(StringResources.CountryChangeSettingsFragmentRemovalWarning,
							StringResources.Yes, StringResources.No).Subscribe(dlgResult =>
							{
								if (dlgResult != DialogResult.Positive)
								{
									return;
								}

								settingsActivity.ChangeCountry(selectedCountry);
							});
					}
					else
					{
						settingsActivity.ChangeCountry(selectedCountry);
					}
				}
			});
		}


		/// <summary>
		/// Does nothing while an activation is in progress, so repeated taps do not open a second
		/// login screen; request code 3 is what the host activity receives with the result.
		/// </summary>
		private void LogIn()
		{
			if (!ActivationService.InProgress)
			{
				Activity.StartActivityForResult(typeof(LoginActivity), 3);
			}
		}

		/// <summary>
		/// The refresh is posted to the UI thread because it changes views.
		/// </summary>
		private void SyncManager_OnReceivedUnlimitedUpdate(UnlimitedStateUpdateEventArgs obj)
		{
			Activity.RunOnUiThread(UpdateBuyWordsControls);
		}

		/// <summary>
		/// On yes, deactivation starts. On any other answer, the buttons go back to the signed-in
		/// layout, with logout shown and login hidden.
		/// </summary>
		private void LogOut()
		{
			DialogService.ShowMessageDialog(StringResources.deactivate_question, StringResources.Yes, StringResources.No)
				.SubscribeOn(ScheduleProvider.UiScheduler).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(result =>
				{
					if (result == DialogResult.Positive)
					{
						Deactivate();
					}
					else
					{
						LoginButton.Visibility = ViewStates.Gone;
						LogoutButton.Visibility = ViewStates.Visible;
					}
				});
		}

		/// <summary>
		/// Remaining pages show only when a page count exists, the unlimited state is not Ok and
		/// access is not NONE. The count is rounded up, for example 12.2 shows as 13. In that case
		/// the buy button is turned on only for TalvoZo logins and left as it is for others;
		/// otherwise both are hidden.
		/// </summary>
		private void UpdateBuyWordsControls()
		{
			var currentState = Config.Instance.GetCurrentUnlimitedState();
			var unlimitedAccess = Config.Instance.GetUnlimitedAccess();

			if (Config.Instance.RalmetraPagesLeft.HasValue && currentState.State != Core.Comm.Packets.Responses.Unlimited.UnlimitedState.Ok && unlimitedAccess != Reader.Db.UnlimitedAccess.NONE)
			{
				RemainingPages.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.SettingsRemainingPages, (long)Math.Ceiling(Config.Instance.RalmetraPagesLeft.Value));
				RemainingPages.Visibility = ViewStates.Visible;
				if (Config.Instance.IsLoggedInTalvoZo)
				{
					BuyWordsTalvoZoButton.Visibility = ViewStates.Visible;
				}
			}
			else
			{
				RemainingPages.Visibility = ViewStates.Gone;
				BuyWordsTalvoZoButton.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Sends an analytics event, shows a progress dialog, then runs the logout off the UI
		/// thread; HideDeactivateProgress closes the dialog whether the logout succeeds or fails.
		/// </summary>
		private void Deactivate()
		{
			(Activity.Application as RalmetraApplication).GASendEvent(
				"Settings", "Deactivate", string.Empty, 0);
			DialogService.ShowProgressDialog(null,
				StringResources.DeleteDataSettings);
			ThreadPool.QueueUserWorkItem(DeactivateBackgroundJob);
		}

		/// <summary>
		/// Runs on a thread-pool thread. The error callback and the catch both log and hide the
		/// progress dialog, and the success callback resets the controls to the signed-out layout.
		/// Each UI change goes through Activity?.RunOnUiThread, so nothing is posted once the
		/// fragment has detached.
		/// </summary>
		private void DeactivateBackgroundJob(object o)
		{
			try
			{
				var logoutResult = IoCContainer.Instance.Resolve<IAccountService>().Logout();

				logoutResult.OnError(e =>
				{
					Core.Utils.Diag.Log.Warning(this, "failed to deactivate: {0}", e);
					Activity?.RunOnUiThread(HideDeactivateProgress);
				});

				logoutResult.OnSuccess(_ =>
				{
					Activity?.RunOnUiThread(() =>
					{
						// LoggedAs is null when the view is gone, so this returns early both after
						// OnDestroy and after the view alone is destroyed, and the progress dialog
						// is then not hidden here.
						if (_isDestroyed || LoggedAs == null)
						{
							return;
						}

						LoggedAs.Visibility = ViewStates.Gone;
						LogoutButton.Visibility = ViewStates.Gone;
						LoginWithRalmetraButton.Visibility = ViewStates.Gone;
						LoginWithTalvoZoButton.Visibility = ViewStates.Gone;
						LoginButton.Visibility = ViewStates.Visible;
						BuyWordsTalvoZoButton.Visibility = ViewStates.Gone;
						RemainingPages.Visibility = ViewStates.Gone;
						ChangePasswordButton.Visibility = ViewStates.Gone;

						// Both auto-login flags on the application are cleared together with the
						// view reset.
						RalmetraApplication.TryAutoLoginWithPlay = false;
						RalmetraApplication.TryAutoLoginWithTalvoZo = false;

						HideDeactivateProgress();
					});
				});
			}
			catch (Exception e)
			{
				// A throw from Resolve or from Logout itself takes the same path as an error
				// result.
				Core.Utils.Diag.Log.Warning(this, "failed to deactivate: {0}", e);
				Activity?.RunOnUiThread(HideDeactivateProgress);
			}
		}

		/// <summary>
		/// Runs on both success and failure, so BaseActivity.OnLogout is called even when logout
		/// failed; the cast skips that call for hosts that are not a BaseActivity.
		/// </summary>
		private void HideDeactivateProgress()
		{
			DialogService.HideProgressDialog();
			(Activity as BaseActivity)?.OnLogout();
		}
	}
}
