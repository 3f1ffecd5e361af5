/*
 * Drives the subscription panel of the main screen. One inflated layout holds several overlapping
 * panels, and only one is shown at a time, chosen from sync progress, the stored unlimited access
 * and state, and which store services are available. ChangeLayout makes that choice. It runs on
 * every resume, on each SyncManager state or unlimited-update event (posted to the UI thread), and
 * on Refresh. Buy and trial taps route to purchase, a service login or the login activity, and a
 * successful login can chain into purchase. For Play users with an active plan, a promo image is
 * requested from the unlimited service once the image view has a measured size, cached in fields,
 * and loaded with Picasso.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Reader.Sync;
using Ralmetra.Services;
using StringResources = Ralmetra.Mobile.Localization.StringResources;
using Ralmetra.Android.Eink;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Localization;
using Android.Runtime;
using Android.Views;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Sync.UnlimitedMgmt;
using Ralmetra.Reader.Sync.Catalogue;
using Square.Picasso;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
	/// <summary>
	/// Implements the global layout listener to learn when PromoImage has been measured, and
	/// Html.IImageGetter through GetDrawable to place logos inline in formatted text.
	/// </summary>
	public class MainScreenAbonamentFragment : BaseFragment, ViewTreeObserver.IOnGlobalLayoutListener, Html.IImageGetter
	{
		public const string Tag = "MainScreenAbonamentFragment";
		/// <summary>
		/// Created in OnActivityCreated. OnDestroyView and LoadPromoImage use it without a null
		/// check, so they expect OnActivityCreated to have run.
		/// </summary>
		protected UnlimitedSvcClient _unlimitedSvcClient;
		protected IHardwareData _hwData;
		/// <summary>
		/// Promo click target. When it has a value, PromoImage_Click uses it instead of
		/// _promoImageTargetUrl. It is set together with the URL fields, on the UI thread, from
		/// each promo response.
		/// </summary>
		protected long? _promoImageTargetBookId;
		protected string _promoImageTargetUrl;
		/// <summary>
		/// Cached image URL. While it is non-empty, LoadPromoImage reloads it through Picasso
		/// instead of asking the service again. An empty response clears it, so the next load
		/// queries the service.
		/// </summary>
		protected string _promoImageUrl;
		/// <summary>
		/// Becomes true on the first global layout, when PromoImage has a real width and height to
		/// send with the promo request. LoadPromoImage does nothing before that.
		/// </summary>
		protected bool _promoImageMeasured;
		/// <summary>
		/// One-shot guard for OnGlobalLayout, because the listener is called on every layout pass.
		/// It is reset in OnActivityCreated for each new view.
		/// </summary>
		private bool promoLayoutHandlerCalled;

		/// <summary>
		/// Resolved from the container on each access, not cached.
		/// </summary>
		private IActivationService ActivationService
		{
			get
			{
				return IoCContainer.Instance.Resolve<IActivationService>();
			}
		}

		/// <summary>
		/// ret starts false and only the callback can set it, so the property reads false when the
		/// callback does not run.
		/// </summary>
		private bool IsTalvoZo
		{
			get
			{
				bool ret = false;
				this.UseApplicationContext<RalmetraApplication>(app => ret = app.IsTalvoZoServiceAvailable);
				return ret;
			}
		}

		private bool IsPlay
		{
			get
			{
				bool ret = false;
				this.UseApplicationContext<RalmetraApplication>(app => ret = app.IsPlayServiceAvailable);
				// Parsed as (available && !activated) || logged in to Play. A Play login always
				// counts, while availability counts only on a device that is not activated.
				// Example: service available, device activated, not logged in gives false.
				ret = ret && !Config.Instance.IsActivated || Config.Instance.IsLoggedInPlay;
				return ret;
			}
		}

		private bool IsBralelor
		{
			get
			{
				bool ret = false;
				this.UseApplicationContext<RalmetraApplication>(app => ret = app.IsBralelorServiceAvailable);
				// Same shape as IsPlay but with the Plus login: (available && !activated) ||
				// IsLoggedInPlus.
				ret = ret && !Config.Instance.IsActivated || Config.Instance.IsLoggedInPlus;
				return ret;
			}
		}

		/// <summary>
		/// Each view property looks the view up again on every access and returns null once the
		/// fragment has no view. Callers null-check the result instead of holding references across
		/// view recreation.
		/// </summary>
		private ViewGroup AbonamentError
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentError);
			}
		}

		private ViewGroup AbonamentEnded
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentEnded);
			}
		}

		private ViewGroup AbonamentNeedSync
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentNeedSync);
			}
		}

		private ViewGroup AbonamentProgress
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentProgress);
			}
		}

		private ViewGroup AbonamentBuy
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentBuy);
			}
		}

		private ViewGroup AbonamentBuyPlay
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentBuyPlay);
			}
		}

		private ViewGroup AbonamentActive
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentActive);
			}
		}

		private ViewGroup AbonamentActivePlay
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ViewGroup>(Resource.Id.AbonamentActivePlay);
			}
		}

		private TextView PlayChooseThousandsBooks
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.PlayChooseThousandsBooks);
			}
		}

		private Button PlayTrialButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<Button>(Resource.Id.PlayTrialButton);
			}
		}

		private Button PlayBuyButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<Button>(Resource.Id.PlayBuyButton);
			}
		}

		private TextView ChooseThousandsBooks
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.ChooseThousandsBooks);
			}
		}

		private TextView ReadWithoutLimitsRalmetra
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.ReadWithoutLimitsRalmetra);
			}
		}

		private Button BuyButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<Button>(Resource.Id.BuyButton);
			}
		}

		private RelativeLayout TrialButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<RelativeLayout>(Resource.Id.TrialButton);
			}
		}

		private TextView InfoBeforeContract
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.InfoBeforeContract);
			}
		}

		private TextView TrialCaption
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.TrialCaption);
			}
		}

		private ImageView PromoImage
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<ImageView>(Resource.Id.PromoImage);
			}
		}

		private TextView CurrentPacket
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.CurrentPacket);
			}
		}

		private TextView PacketDays
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.PacketDays);
			}
		}

		private TextView DaysPlus
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.DaysPlus);
			}
		}

		private TextView Continuation
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.Continuation);
			}
		}

		private TextView AbonamentRenewMethodCaption
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.AbonamentRenewMethodCaption);
			}
		}

		private TextView DaysCaption
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.DaysCaption);
			}
		}

		private TextView CurrentPacketExpired
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.CurrentPacketExpired);
			}
		}

		private TextView PackageValid
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.PackageValid);
			}
		}

		private TextView LibraryLock
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.LibraryLock);
			}
		}

		private TextView TooManyDevices
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.TooManyDevices);
			}
		}

		private TextView Prolongation
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.Prolongation);
			}
		}

		private Button AvailabilityButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<Button>(Resource.Id.AvailabilityButton);
			}
		}

		private TextView AvailabilityButtonCaption1
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.AvailabilityButtonCaption1);
			}
		}

		private TextView AvailabilityButtonCaption2
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.AvailabilityButtonCaption2);
			}
		}

		private TextView NeedSync
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.NeedSync);
			}
		}

		private TextView ErrorDescription
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.ErrorDescription);
			}
		}

		private Button DisableDeviceButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<Button>(Resource.Id.DisableDeviceButton);
			}
		}

		private RelativeLayout BuyPagesButton
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<RelativeLayout>(Resource.Id.BuyPagesButton);
			}
		}

		private TextView BuyPagesCaption1
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.BuyPagesCaption1);
			}
		}

		private TextView BuyPagesCaption2
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<TextView>(Resource.Id.BuyPagesCaption2);
			}
		}

		private CustomTextView AbonamentSyncProgressCaption
		{
			get
			{
				if(View == null)
					return null;
				return View.FindViewById<CustomTextView>(Resource.Id.AbonamentSyncProgressCaption);
			}
		}

		private ProgressBar AbonamentSyncProgressBar
		{
			get
			{
				return View?.FindViewById<ProgressBar>(Resource.Id.AbonamentSyncProgressBar);
			}
		}

		private object _layoutChangeLock = new object();

		public MainScreenAbonamentFragment()
		{
		}

		public MainScreenAbonamentFragment(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// attachToRoot is false because the fragment manager adds the returned view to the
		/// container itself.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.MainScreenAbonament, container, false);
		}

		public override void OnDestroyView()
		{
			// Cancels any pending Picasso load into the image view that is going away, so a late
			// download does not target a detached view.
			if(PromoImage != null)
			{
				Picasso.With(Activity).CancelRequest(PromoImage);
			}

			_unlimitedSvcClient.OnError -= UnlimitedSvcClient_OnError;

			base.OnDestroyView();
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			var defaultFont = TypefaceManager.Get("DroidSerif.ttf");
			var boldFont = TypefaceManager.Get("DroidSerif-Bold.ttf");
			var lightFont = TypefaceManager.Get("Roboto.ttf");

			// Reset before the listener is registered, so the first layout of this new view
			// triggers the promo load again.
			promoLayoutHandlerCalled = false;
			PromoImage.ViewTreeObserver.AddOnGlobalLayoutListener(this);

			if(TrialButton != null)
			{
				UpdateTrialButton();
				TrialButton.Click += TrialButtonClick;
			}

			TrialCaption.SetTypeface(defaultFont, TypefaceStyle.Normal);
			if(BuyButton != null)
			{
				BuyButton.SetTypeface(boldFont, TypefaceStyle.Bold);
				// On TalvoZo the standard buy button gets a blue background.
				if(IsTalvoZo)
					BuyButton.SetBackgroundResource(Resource.Drawable.button_blue);
				BuyButton.Click += BuyButtonClick;
			}

			if(TrialCaption != null)
				TrialCaption.SetTypeface(boldFont, TypefaceStyle.Bold);

			if(PlayBuyButton != null)
			{
				PlayBuyButton.SetTypeface(lightFont, TypefaceStyle.Normal);
				// The Play buttons share the standard click handlers, so both layouts use the same
				// routing.
				PlayBuyButton.Click += BuyButtonClick;
			}

			if(PlayTrialButton != null)
			{
				PlayTrialButton.SetTypeface(lightFont, TypefaceStyle.Normal);
				PlayTrialButton.Click += TrialButtonClick;
			}

			if(ChooseThousandsBooks != null)
			{
				var pText = FormatHelper.GetFormattedHtml(StringResources.AbonamentChooseThousandsEbooks);
				ChooseThousandsBooks.TextFormatted = pText;
			}

			if(InfoBeforeContract != null)
			{
				if(IsTalvoZo)
				{
					// Links in the HTML notice respond to taps only with LinkMovementMethod set.
					// Without it they render but do nothing.
					InfoBeforeContract.SetLinkTextColor(new global::Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.red)));
					InfoBeforeContract.MovementMethod = LinkMovementMethod.Instance;
					InfoBeforeContract.Visibility = ViewStates.Visible;
				}
				else
				{
					InfoBeforeContract.Visibility = ViewStates.Gone;
				}
			}

			if(DisableDeviceButton != null)
			{
				DisableDeviceButton.SetTypeface(boldFont, TypefaceStyle.Bold);
				DisableDeviceButton.Click += DisableDeviceButton_Click;
			}

			if(BuyPagesButton != null)
			{
				BuyPagesButton.Click += BuyPagesButton_Click;
			}

			BuyPagesCaption1.SetTypeface(boldFont, TypefaceStyle.Bold);
			BuyPagesCaption2.SetTypeface(boldFont, TypefaceStyle.Bold);

			// The client is created after the view wiring. Its promo and error callbacks reach the
			// views through RunOnUiThread in their handlers.
			_unlimitedSvcClient = new UnlimitedSvcClient(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
			_hwData = new AndroidHardwareData(Activity);

			_unlimitedSvcClient.OnGotPromoImage += UnlimitedSvcClient_OnGotPromoImage;
			_unlimitedSvcClient.OnError += UnlimitedSvcClient_OnError;

			if(PromoImage != null)
				PromoImage.Click += PromoImage_Click;

			// On this device the sync progress bar gets its own indeterminate drawable.
			if(Ralmetra.Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsInkBookFocus)
			{
				AbonamentSyncProgressBar.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.progressbar_sync);
			}
		}

		/// <summary>
		/// Restores the trial caption's visibility, background and text. ChangeLayout calls it
		/// after every state switch, so the button looks the same whichever panel was chosen.
		/// </summary>
		private void UpdateTrialButton()
		{
			this.UseApplicationContext<RalmetraApplication>(
				app =>
				{
					TrialCaption.Visibility = ViewStates.Visible;
					TrialButton.SetBackgroundResource(Resource.Drawable.button_custom);
					TrialCaption.Text = StringResources.BookDetailsTry;
				});
		}

		private void PromoImage_Click(object sender, EventArgs e)
		{
			var baseActivity = Activity as BaseActivity;

			// A target book id takes precedence. The URL is used only when no id is set, and the
			// tap does nothing when neither is present.
			if(_promoImageTargetBookId.HasValue)
			{
				baseActivity.OpenProductPage(_promoImageTargetBookId.Value);
			}
			else if(!String.IsNullOrEmpty(_promoImageTargetUrl))
			{
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(_promoImageTargetUrl));
				// A null from ResolveActivity means no installed app handles the URL. Starting the
				// intent anyway would throw ActivityNotFoundException, so the tap is ignored
				// instead.
				if(intent.ResolveActivity(baseActivity.PackageManager) != null)
				{
					baseActivity.StartActivity(intent);
				}
			}
		}

		private void UnlimitedSvcClient_OnError(Exception error)
		{
			// Skips callbacks that arrive after the fragment has left its activity, when Activity
			// can no longer be used to reach the UI thread.
			if(!_isAttached)
				return;

			// Clears only the bitmap. The stored targets and URL stay as they were, so a tap can
			// still follow the last promo.
			Activity.RunOnUiThread(() =>
			{
				if(PromoImage != null)
				{
					PromoImage.SetImageBitmap(null);
				}
			});
		}

		private void UnlimitedSvcClient_OnGotPromoImage(PromoImageResponse response)
		{
			if(_isAttached && PromoImage != null)
			{
				// An empty URL means there is no promo. Targets and cache are cleared, so taps do
				// nothing and the next load asks the service again.
				if(String.IsNullOrEmpty(response.ImageUrl))
				{
					Activity.RunOnUiThread(() =>
					{
						_promoImageTargetBookId = null;
						_promoImageTargetUrl = null;
						_promoImageUrl = null;
						PromoImage.SetImageBitmap(null);
					});
				}
				else
				{
					// The fields are written inside the UI-thread block, so PromoImage_Click and
					// LoadPromoImage, which run on the UI thread, see them updated together.
					Activity.RunOnUiThread(() =>
					{
						_promoImageTargetBookId = response.TargetBookId;
						_promoImageTargetUrl = response.TargetUrl;
						_promoImageUrl = response.ImageUrl;

						ShowPromoImage(_promoImageUrl);
					});
				}
			}
		}

		private void ShowPromoImage(String imageUrl)
		{
			if(PromoImage != null)
			{
				// Rgb565 stores two bytes per pixel instead of four, halving bitmap memory at the
				// cost of colour depth.
				Picasso.With(Activity)
					.Load(imageUrl)
					.Config(Bitmap.Config.Rgb565)
					.Into(PromoImage);
			}
		}

		private void DisableDeviceButton_Click(object sender, EventArgs e)
		{
			var baseActivity = (Activity as BaseActivity);
			baseActivity.RecycleDevice(null);
		}

		private void BuyPagesButton_Click(object sender, EventArgs e)
		{
			var baseActivity = Activity as BaseActivity;
			// Uses the words request code, while the buy and trial buttons use the unlimited one.
			baseActivity.StartUnlimitedPurchaseActivity(RequestCodes.WordsBuyRequest);
		}

		private void AvailabilityButton_Click(object sender, EventArgs e)
		{
			// Asks the sync service to refresh the unlimited state for the application.
			this.UseApplicationContext<RalmetraApplication>(app => SyncService.RefreshUnlimited(app));
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// Request code 3 is the one StartLoginActivityForResult uses, so a successful login
			// can continue into purchase.
			if((requestCode == 2 || requestCode == 3) && (resultCode == (int)global::Android.App.Result.Ok))
			{
				var currentState = Config.Instance.GetCurrentUnlimitedState();
				// Purchase starts only when the device ended up activated, no sync is running and
				// the stored state has no error. Otherwise the panel stays as ChangeLayout draws
				// it.
				if(Config.Instance.IsActivated && !SyncManager.Instance.IsInProgress && currentState.ErrorCode == UnlimitedError.NoError)
				{
					var baseActivity = (Activity as BaseActivity);
					baseActivity.StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
				}
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			// The configured country picks the localized variant of the Play text set below.
			var currentCountry = CountryConvert.FromISOCode(Config.Instance.Country);

			// Subscribed here and removed in OnPause. The singleton SyncManager therefore calls
			// only into a resumed fragment, and repeated resumes do not stack handlers.
			SyncManager.Instance.OnStateChanged += SyncManagerStateChanged;
			SyncManager.Instance.OnReceivedUnlimitedUpdate += SyncManagerReceivedUnlimitedUpdate;

			// Captions are assigned from the localized resources on every resume rather than once
			// at creation.
			AvailabilityButtonCaption1.Text = Mobile.Localization.StringResources.AbonamentCheckSubscriptionPeriod1;
			AvailabilityButtonCaption2.Text = Mobile.Localization.StringResources.AbonamentCheckSubscriptionPeriod2;
			BuyButton.Text = Mobile.Localization.StringResources.buyNow;
			PlayBuyButton.Text = Mobile.Localization.StringResources.AbonamentPlayBuy;
			// When the user is not logged in to Play, the Play trial button asks them to log in
			// there first.
			PlayTrialButton.TextFormatted = FormatHelper.GetFormattedHtml(
				Config.Instance.IsLoggedInPlay
					? Mobile.Localization.StringResources.AbonamentPlayTrial
					: Mobile.Localization.StringResources.AbonamentLoginToCzytelniaInPlay);
			ISpanned txt;
			txt = FormatHelper.GetFormattedHtml(StringResources.AbonamentReadWithoutLimitsRalmetra);
			ReadWithoutLimitsRalmetra.TextFormatted = txt;
			txt = FormatHelper.GetFormattedHtml(
				CountryLocalize.GetLocalizedText(
					currentCountry
					, StringResources.AbonamentChooseThousandsEbooksPlay
				));
			PlayChooseThousandsBooks.TextFormatted = txt;
			InfoBeforeContract.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.TalvoZoInfoBeforeContract);
			DisableDeviceButton.Text = StringResources.ChangeDevice;
			BuyPagesCaption1.Text = StringResources.TalvoZoBuyAdditionalPages1;
			BuyPagesCaption2.Text = StringResources.TalvoZoBuyAdditionalPages2;
			AbonamentSyncProgressCaption.Text = StringResources.AbonamentSyncProgress;
			LibraryLock.Text = StringResources.AbonamentLibraryLockIn;
			AbonamentRenewMethodCaption.Text = StringResources.AbonamentRenewMethod + " ";
			Prolongation.Text = StringResources.AbonamentRenewMethod + " ";
			PackageValid.Text = StringResources.AbonamentValidPeriod;
			DaysCaption.Text = StringResources.StatisticsDays;

			// Draws the panel for the current state once all captions are in place.
			ChangeLayout();
		}

		public override void OnPause()
		{
			base.OnPause();
			SyncManager.Instance.OnStateChanged -= SyncManagerStateChanged;
			SyncManager.Instance.OnReceivedUnlimitedUpdate -= SyncManagerReceivedUnlimitedUpdate;
		}

		private void SyncManagerStateChanged(Reader.Sync.Events.SyncStateEventArgs e)
		{
			// ChangeLayout touches views, so both sync handlers post it to the UI thread.
			Activity.RunOnUiThread(() => ChangeLayout());
		}

		private void SyncManagerReceivedUnlimitedUpdate(UnlimitedStateUpdateEventArgs obj)
		{
			Activity.RunOnUiThread(() => ChangeLayout());
		}

		/// <summary>
		/// Order matters. An activated device goes straight to purchase. Otherwise TalvoZo or Play
		/// purchase is tried, then the Bralelor login, which flags that purchase should start after
		/// it, and finally the plain login screen.
		/// </summary>
		private void BuyButtonClick(object sender, EventArgs e)
		{
			var activity = (Activity as TabsFragmentActivity);
			if(Config.Instance.IsActivated)
			{
				activity.StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
			}
			else if(IsTalvoZo || IsPlay)
			{
				activity.StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
			}
			else if(IsBralelor)
			{
				activity.StartUnlimitedPurchaseActivityAfterPlusLogin = true;
				activity.LoginWithBralelor(true);
			}
			else
			{
				StartLoginActivityForResult();
			}
		}

		/// <summary>
		/// Ignored while an activation runs, so a second tap cannot open a second login.
		/// </summary>
		private void StartLoginActivityForResult()
		{
			if(ActivationService.InProgress)
				return;

			var loginIntent = new Intent(Activity, typeof(LoginActivity));
			// Request code 3 brings the result back to OnActivityResult, which may go on into
			// purchase.
			StartActivityForResult(loginIntent, 3);
		}

		/// <summary>
		/// Same routing as BuyButtonClick. A trial tap also ends in the purchase activity with the
		/// unlimited request code, or in a login first.
		/// </summary>
		private void TrialButtonClick(object sender, EventArgs e)
		{
			var activity = (Activity as TabsFragmentActivity);
			if(Config.Instance.IsActivated)
			{
				activity.StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
			}
			else if(IsTalvoZo || IsPlay)
			{
				activity.StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
			}
			else if(IsBralelor)
			{
				activity.StartUnlimitedPurchaseActivityAfterPlusLogin = true;
				activity.LoginWithBralelor(true);
			}
			else
			{
				StartLoginActivityForResult();
			}
		}

		private void ShowPacketName(AbstractUnlimitedInfo unlimitedState)
		{
			// Trial shows a fixed caption and leaves CurrentPacketExpired unchanged. Other states
			// format the packet name into both views.
			if(unlimitedState.State == UnlimitedState.Trial)
			{
				CurrentPacket.Text = StringResources.AbonamentTrialDaysLeft;
			}
			else
			{
				var txt = FormatHelper.GetFormattedHtml(StringResources.AbonamentYourPacketFmt, unlimitedState.PacketName);

				CurrentPacket.TextFormatted = txt;
				CurrentPacketExpired.TextFormatted = txt;
			}
		}

		private void ShowValidPacketInfo(AbstractUnlimitedInfo unlimitedState)
		{
			// Days left include the current partial day: the truncated total days plus one.
			// Example: expiry in 2.6 days gives 3. Expired 0.5 days ago gives -0.5, which
			// truncates to 0, so the result is 1. Expired 3 days ago gives -2.
			var daysLeft = 1 + (int)(unlimitedState.LocalExpirationTime.Subtract(DateTime.Now).TotalDays);

			// Negative counts become 0. The text shows at most 99, and DaysPlus appears from 100
			// on: 150 days shows 99 with the plus visible.
			var daysLeftWithMaxValue = Math.Max(0, daysLeft);

			PacketDays.Text = Math.Min(99, daysLeftWithMaxValue).ToString();
			DaysPlus.Visibility = daysLeftWithMaxValue > 99 ? ViewStates.Visible : ViewStates.Gone;

			var type = string.Empty;
			// Any state other than OneTime and Terminated, such as Subscription or Trial, is
			// labelled as recurring.
			if(unlimitedState.State == UnlimitedState.OneTime)
				type = StringResources.AbonamentOneTimeMethod;
			else if(unlimitedState.State == UnlimitedState.Terminated)
				type = StringResources.AbonamentTerminated;
			else type = StringResources.AbonamentRecurringMethod;

			Continuation.Text = type;
		}

		/// <summary>
		/// Hides every panel except the target with Invisible, so all of them keep their space in
		/// the layout, then shows the target. Returns without changes when the view is gone, which
		/// it tests through one panel.
		/// </summary>
		private void ShowLayout(ViewGroup layout)
		{
			if(AbonamentNeedSync == null)
				return;
			if(AbonamentNeedSync != layout)
				AbonamentNeedSync.Visibility = ViewStates.Invisible;
			if(AbonamentEnded != layout)
				AbonamentEnded.Visibility = ViewStates.Invisible;
			if(AbonamentBuy != layout)
				AbonamentBuy.Visibility = ViewStates.Invisible;
			if(AbonamentBuyPlay != layout)
				AbonamentBuyPlay.Visibility = ViewStates.Invisible;
			if(AbonamentActive != layout)
				AbonamentActive.Visibility = ViewStates.Invisible;
			if(AbonamentActivePlay != layout)
				AbonamentActivePlay.Visibility = ViewStates.Invisible;
			if(AbonamentError != layout)
				AbonamentError.Visibility = ViewStates.Invisible;
			if(AbonamentProgress != layout)
				AbonamentProgress.Visibility = ViewStates.Invisible;

			if(layout.Visibility != ViewStates.Visible)
				layout.Visibility = ViewStates.Visible;
		}

		private void LoadPromoImage()
		{
			// Needs both the measured size from OnGlobalLayout and a Play login. ChangeLayout and
			// OnGlobalLayout both call it, and whichever call comes after the measurement can do
			// the load.
			if(!_promoImageMeasured)
				return;

			if(!Config.Instance.IsLoggedInPlay)
				return;

			if(!String.IsNullOrEmpty(_promoImageUrl))
			{
				ShowPromoImage(_promoImageUrl);
			}
			else
			{
				// Requests a promo sized to the view. The answer arrives in
				// UnlimitedSvcClient_OnGotPromoImage or UnlimitedSvcClient_OnError.
				_unlimitedSvcClient.BeginGetPromoImage(_hwData, PromoImage.Width, PromoImage.Height);
			}
		}

		private void ChangeLayout()
		{
			// With no view there is nothing to draw.
			if(AbonamentNeedSync == null)
				return;
			// A running sync overrides every other state with the progress panel.
			if(SyncManager.Instance.IsInProgress)
			{
				ShowLayout(AbonamentProgress);
				return;
			}

			AbstractUnlimitedInfo unlimitedState;
			try
			{
				unlimitedState = Config.Instance.GetCurrentUnlimitedState();
			}
			catch(ArgumentException e)
			{
				// An ArgumentException that names a parameter is handled as a config database
				// missing a migration. The migration for that name is applied and the read is
				// retried once, so a second failure propagates. Without a parameter name the
				// exception is rethrown unchanged.
				if(e.ParamName == null)
					throw;

				if (Activity != null)
					ConfDbUpdater.ApplyMissingMigration(Activity, e.ParamName);

				unlimitedState = Config.Instance.GetCurrentUnlimitedState();
			}

			var access = Config.Instance.GetUnlimitedAccess();

			var syncRequired = access == UnlimitedAccess.SyncRequired;

			// The access checks run before the per-state switch, and each handled case returns. So
			// access problems override whatever the plan state would show. WordLimitExceed only
			// short-circuits for TalvoZo logins, and otherwise falls through to the error-code
			// and state checks.
			switch(access)
			{
				case UnlimitedAccess.WordLimitExceed:
					{
						if(Config.Instance.IsLoggedInTalvoZo)
						{
							ErrorDescription.Text = Mobile.Localization.StringResources.AbonamentTalvoZoWordLimitExceed;
							DisableDeviceButton.Visibility = ViewStates.Gone;
							BuyPagesButton.Visibility = ViewStates.Visible;
							ShowLayout(AbonamentError);
							return;
						}
					}
					break;
				case UnlimitedAccess.SyncRequired:
					{
						ErrorDescription.Text = StringResources.unl_sync_required;
						DisableDeviceButton.Visibility = ViewStates.Gone;
						BuyPagesButton.Visibility = ViewStates.Gone;
						ShowLayout(AbonamentError);
						return;
					}
				case UnlimitedAccess.MaybeInvalid:
					{
						if(unlimitedState.State == UnlimitedState.Rejected)
						{
							ErrorDescription.Text = StringResources.unl_rejected_desc;
						}
						else
						{
							var timeToLock = Config.Instance.GetConditionalReadOnlyAccess();

							// The time until read-only lock counts its partial day: 2.4 days gives
							// 1 + 2 = 3. The localizer then picks the unit word for that number.
							var daysLeft = 1 + (int)timeToLock.TotalDays;
                            var unitLabel = IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("in_days_", daysLeft);
							var daysLeftText = string.Format("{0} {1}", daysLeft, unitLabel);
							ErrorDescription.Text = String.Format(StringResources.unl_maybe_invalid_desc, daysLeftText);
						}

						DisableDeviceButton.Visibility = ViewStates.Gone;
						BuyPagesButton.Visibility = ViewStates.Gone;
						ShowLayout(AbonamentError);
						return;
					}
			}

			if(unlimitedState.ErrorCode != UnlimitedError.NoError)
			{
				ErrorDescription.Text = unlimitedState.ServerErrorMessage;

				var maxEinkCount = unlimitedState.MaxEinkCount;
				var errorCode = unlimitedState.ErrorCode;
				// The change-device button shows only for MaxEinksReached with a positive device
				// limit. For every other error code it is hidden.
				var showDisableDeviceButton = errorCode == UnlimitedError.MaxEinksReached;
				showDisableDeviceButton = showDisableDeviceButton && maxEinkCount > 0;
				DisableDeviceButton.Visibility = showDisableDeviceButton ? ViewStates.Visible : ViewStates.Gone;
				ShowLayout(AbonamentError);
				return;
			}

			if(syncRequired)
			{
				NeedSync.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.AbonamentNeedSync);
				ShowLayout(AbonamentNeedSync);
				return;
			}

			// Read once into a local and used by the switch below.
			var config = Config.Instance;
			// Users signed in to Ralmetra but not to Play get the standard layouts even where the
			// Play service is available.
			var isLoggedInRalmetraButNotInPlay = config.IsLoggedInRalmetra && !config.IsLoggedInPlay;

			if(unlimitedState != null)
				this.UseApplicationContext<RalmetraApplication>(
					app =>
					{
						switch(unlimitedState.State)
						{
							case UnlimitedState.Unknown:
								{
									ErrorDescription.Text = StringResources.ActivationSynchronizationSms;
									DisableDeviceButton.Visibility = ViewStates.Gone;
									BuyPagesButton.Visibility = ViewStates.Gone;
									ShowLayout(AbonamentError);
									break;
								}
							case UnlimitedState.None:
								{
									// The Play panel is used when the Play service is available,
									// unless the user is logged in to Ralmetra but not to Play.
									if(app.IsPlayServiceAvailable && !isLoggedInRalmetraButNotInPlay)
									{
										ShowLayout(AbonamentBuyPlay);
										// None offers the trial and hides the buy button. Ended
										// below does the reverse.
										PlayTrialButton.Visibility = ViewStates.Visible;
										PlayBuyButton.Visibility = ViewStates.Gone;
									}
									else
									{
										ShowLayout(AbonamentBuy);
										TrialButton.Visibility = ViewStates.Visible;
										BuyButton.Visibility = ViewStates.Gone;
									}
									break;
								}
							case UnlimitedState.Ended:
								{
									if(app.IsPlayServiceAvailable && !isLoggedInRalmetraButNotInPlay)
									{
										ShowLayout(AbonamentBuyPlay);
										PlayTrialButton.Visibility = ViewStates.Gone;
										PlayBuyButton.Visibility = ViewStates.Visible;
									}
									else
									{
										ShowLayout(AbonamentBuy);
										TrialButton.Visibility = ViewStates.Gone;
										BuyButton.Visibility = ViewStates.Visible;
									}
									break;
								}
							case UnlimitedState.Subscription:
							case UnlimitedState.Trial:
							case UnlimitedState.OneTime:
								{
									// On Play, active plans show the promo image. Elsewhere they
									// show the packet name and days left.
									if(app.IsPlayServiceAvailable && !isLoggedInRalmetraButNotInPlay)
									{
										LoadPromoImage();
										ShowLayout(AbonamentActivePlay);
									}
									else
									{
										ShowLayout(AbonamentActive);
										ShowPacketName(unlimitedState);
										ShowValidPacketInfo(unlimitedState);
									}
									break;
								}
							case UnlimitedState.Rejected:
								{
									// Rejected looks like an active plan on Play, but elsewhere it
									// shows the rejection text as an error.
									if(app.IsPlayServiceAvailable && !isLoggedInRalmetraButNotInPlay)
									{
										LoadPromoImage();
										ShowLayout(AbonamentActivePlay);
									}
									else
									{
										ErrorDescription.TextFormatted = FormatHelper.GetFormattedHtml(StringResources.unl_rejected_desc);
										ShowLayout(AbonamentError);
									}
									break;
								}
							case UnlimitedState.Terminated:
								{
									// Terminated is drawn like an active plan, and
									// ShowValidPacketInfo labels it as terminated.
									if(app.IsPlayServiceAvailable && !isLoggedInRalmetraButNotInPlay)
									{
										LoadPromoImage();
										ShowLayout(AbonamentActivePlay);
									}
									else
									{
										ShowLayout(AbonamentActive);
										ShowPacketName(unlimitedState);
										ShowValidPacketInfo(unlimitedState);
									}
									break;
							}
						}
						// Runs after whichever case was chosen, including Unknown and the error
						// panel.
						UpdateTrialButton();
					});
		}

		public void Refresh()
		{
			// Lets the owning activity force a redraw from the current stored state.
			ChangeLayout();
		}

		//ViewTreeObserver.IOnGlobalLayoutListener
		public void OnGlobalLayout()
		{
			// The listener stays registered, so the guard below turns it into a one-time trigger
			// per view.
			if(View == null || PromoImage == null)
				return;

			if(promoLayoutHandlerCalled)
				return;
			promoLayoutHandlerCalled = true;

			_promoImageMeasured = true;
			LoadPromoImage();
		}

		//Html.IImageGetter
		public global::Android.Graphics.Drawables.Drawable GetDrawable(string source)
		{
			var resId = 0;

			// Only the talvozo_logo source maps to a drawable resource.
			if(source == "talvozo_logo")
			{
				resId = Resource.Drawable.talvozo_logo;	
			}

			var drawable = new global::Android.Graphics.Drawables.LevelListDrawable();
			var imgDrawable = ContextCompat.GetDrawable(Context, resId);
			// Level 0 matches the default level, so the image is shown without setting a level.
			drawable.AddLevel(0, 0, imgDrawable);

			// Scales the image to the text height of ReadWithoutLimitsRalmetra while keeping its
			// aspect ratio. The float text size makes the division fractional. Example: a text
			// size of 42 px and a 210x84 image give a factor of 0.5 and bounds of 105x42.
			var zoomFactor = ReadWithoutLimitsRalmetra.TextSize / imgDrawable.IntrinsicHeight;
			drawable.SetBounds(0, 0, (int)(zoomFactor * imgDrawable.IntrinsicWidth), (int)(zoomFactor * imgDrawable.IntrinsicHeight));

			return drawable;
		}
	}
}
