/*
 * Shows the product page for one catalogue item. It loads the item and any linked ebook or
 * audiobook in the background, then lets the user pick a subscription, retail ebook or retail
 * audiobook option, with buy, download, read, sample and audio-sample actions for that option.
 * LoadDetails fills _detailedItem and _linkedDetailedItem and hands off to ShowDetails on the UI
 * thread, which picks the default switch, fills the fields and calls UpdateButtons. UpdateButtons
 * works out which layouts and buttons are visible from the selected switch, the local VersionInfo
 * records and the download, sync and purchase queues. The switches' Selected flags are the shared
 * state that many helpers read, so a switch must be chosen before buttons, cover or ids are
 * computed. Broadcast receivers and the SyncManager event call UpdateButtons again when downloads,
 * purchases or sync change, and a retained object carries the sample player and chosen option
 * across configuration changes.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Ralmetra.AudioServices;
using Ralmetra.Controls;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Publication;
using PresentationMode = Ralmetra.Mobile.Common.Publication.PresentationMode;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.Events;
using Ralmetra.Reader.Utils;
using Ralmetra.Services;
using Ralmetra.Utils;
using Square.Picasso;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using Result = global::Android.App.Result;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Exported lets intents from outside the app start this activity, and the fixed Name gives its
    /// Java class a stable name to target. The caller passes the catalogue id in BookIdExtra and
    /// may pass a CatalogueFormatFilter as an int in BuyOptionDefaultFilter.
    /// </summary>
    [Activity(Name = "ralmetra.activities.ProductPageActivity", Exported = true)]
    public class ProductPageActivity : BaseActivity
    {
        /// <summary>
        /// Carries state from a destroyed instance to its replacement during a configuration
        /// change. OnRetainCustomNonConfigurationInstance builds it and OnCreate reads it back from
        /// LastCustomNonConfigurationInstance. Keeping the playback service object lets an audio
        /// sample survive a rotation, and keeping the selected option keeps the user's switch
        /// instead of recomputing the default.
        /// </summary>
        private class RetainObject : BaseActivityRetainObject
        {
            public IFragmentPlaybackService FragmentPlaybackService { get; set; }
            public BuyOptions SelectedBuyOption { get; set; }
        }

        public const string CheckBalanceProgressTag = "check_balance_progress";
        public const string TransactionProgressTag = "transaction_progress";
        public const string UnlimitedErrorTag = "unlimited_error";
        /// <summary>
        /// Intent extra key for the catalogue id, read as a long with -1 meaning absent. The
        /// metadata-completed broadcast reuses the same key to say which item it concerns.
        /// </summary>
        public const string BookIdExtra = "id";
        /// <summary>
        /// Intent extra key holding a CatalogueFormatFilter stored as an int. SetDefaultBuyOption
        /// uses it once, to bias the first selected option.
        /// </summary>
        public const string BuyOptionDefaultFilter = "buy_option_default_filter";
        /// <summary>
        /// Request code whose successful result in OnActivityResult continues to the unlimited
        /// purchase screen, but only when the account is activated by then.
        /// </summary>
        private const int BralelorLoginRequestCode = 2;
        /// <summary>
        /// Request code for LoginActivity. A cancelled result only hides the progress dialog; a
        /// successful one is not acted on here.
        /// </summary>
        private const int LoginRequestCode = 3;
        /// <summary>
        /// Used only to construct _buyHandler; LoadDetails creates its own retriever for each
        /// background task.
        /// </summary>
        private ItemDetailsRetriever _itemDetailsRetriever;
        /// <summary>
        /// Runs the balance check for Buy and reports back through OnCheckBalanceCompleted or
        /// OnUserLoginRequested. Both handlers are attached in OnCreate and detached in OnDestroy.
        /// </summary>
        private BuyHandler _buyHandler;

        private IDisposable _retailBuyDialogSubscription;
        /// <summary>
        /// Subscription to the sample player's state stream that swaps the toggle button's icon;
        /// disposed in OnDestroy.
        /// </summary>
        private IDisposable _playerStateSubscription;
        /// <summary>
        /// Catalogue data for the requested id, null until LoadDetails succeeds. Most methods
        /// either assume it is set or return early when it is null.
        /// </summary>
        private DetailedItemNewResponse _detailedItem;
        /// <summary>
        /// Details of the item reached through LinkedAudioId, or LinkedEbookId when there is no
        /// audio link; null for an item without a link. The ebook helpers fall back to it when the
        /// main item is not an epub.
        /// </summary>
        private DetailedItemNewResponse _linkedDetailedItem;
        /// <summary>
        /// Blocks BuyButtonClick from starting a second balance check while one is pending. The
        /// login-request and balance-completed handlers reset it.
        /// </summary>
        private bool _isCheckingBalance;
        private BookTransactionReceiver _bookTransactionReceiver;
        private BookUpdateReceiver _bookUpdateReceiver;
        private bool _isTablet;
        private IFragmentPlaybackService _fragmentPlaybackService;
        /// <summary>
        /// Scroll offset of DetailsLayout saved in OnPause and restored in OnResume; null before
        /// the first pause.
        /// </summary>
        private int? _lastScrollY;
        /// <summary>
        /// URL of the cover last requested. LoadProductCover uses it to skip reloading the same
        /// image, and OnResume uses it to tell whether any cover was loaded yet.
        /// </summary>
        private string _loadedCoverUrl;
        /// <summary>
        /// Audio sample URL taken from the loaded item; the toggle button does nothing while it is
        /// null.
        /// </summary>
        private string _audioUrl;
        /// <summary>
        /// Filter from the launching intent, consumed and then cleared by the first
        /// SetDefaultBuyOption call.
        /// </summary>
        private CatalogueFormatFilter? _defaultCatalogueFilter;
        /// <summary>
        /// Option restored from a RetainObject. When it is set it overrides any computed default.
        /// </summary>
        private BuyOptions? _selectedBuyOption;
        /// <summary>
        /// Source for the current LoadDetails task. A new load cancels the previous one, and
        /// OnDestroy cancels it so that a late result is dropped.
        /// </summary>
        private CancellationTokenSource _loadDetailsCancellationTokenSrc;

        public ProductPageActivity()
        {
        }

        /// <summary>
        /// Constructor the Xamarin.Android runtime uses to wrap an existing Java instance.
        /// </summary>
        public ProductPageActivity(IntPtr ptr, global::Android.Runtime.JniHandleOwnership own)
            : base(ptr, own)
        {
        }

        /// <summary>
        /// Asks ISynchrobooksService whether the synchrobook-created message applies to this item's
        /// id and audio document id, and returns that answer unchanged. Returns false when details
        /// are not loaded or the item is not a synchrobook. BookTransactionReceiver calls it after
        /// a purchase.
        /// </summary>
        private bool ShouldShowSynchrobookCreatedMessage()
        {
            if (_detailedItem == null || !_detailedItem.IsSynchrobook())
            {
                return false;
            }

            var audioDocumentId = _detailedItem.GetAudioDocumentId();
            var documentId = _detailedItem.Id;
            var isSynchrobookCreationMessageWasShown = IoCContainer.Instance
                .Resolve<ISynchrobooksService>()
                .ShouldShowSynchrobookCreatedMessage(documentId, audioDocumentId);

            return isSynchrobookCreationMessageWasShown;
        }

        /// <summary>
        /// Each view property calls FindViewById, or the fragment manager, on every access. It
        /// therefore returns null before SetContentView and when the current layout lacks that id,
        /// which is what the callers using ?. rely on.
        /// </summary>
        private ProductPageTopBar ProductPageTopBarFragment => SupportFragmentManager.FindFragmentByTag("ProductTopBarFragment") as ProductPageTopBar;
        private TextView PageCount => FindViewById<TextView>(Resource.Id.product_page_count_caption);
        private ProgressBar LeftProgressBar => FindViewById<ProgressBar>(Resource.Id.loading);
        private ProgressBar RightProgressBar => FindViewById<ProgressBar>(Resource.Id.loading2);
        private ViewGroup ProgressLayout => FindViewById<ViewGroup>(Resource.Id.progress_layout);
        private ViewGroup DetailsLayout => FindViewById<ViewGroup>(Resource.Id.details_layout);
        private ViewGroup BuyButtonsLayout => FindViewById<ViewGroup>(Resource.Id.buy_buttons_layout);
        private ViewGroup OwnButtonsLayout => FindViewById<ViewGroup>(Resource.Id.own_buttons_layout);
        private ViewGroup SyncProgressLayout => FindViewById<ViewGroup>(Resource.Id.sync_progress_layout);
        private TextView SyncProgressTitle => FindViewById<TextView>(Resource.Id.sync_progress_title);
        private Button ReadButton => FindViewById<Button>(Resource.Id.read_button);
        private Button DownloadButton => FindViewById<Button>(Resource.Id.download_button);
        private Button ReadFragmentButton => FindViewById<Button>(Resource.Id.buy_button_fragment3);
        private Button DownloadFragmentButton => FindViewById<Button>(Resource.Id.buy_button_fragment1);
        private Button BuyButton => FindViewById<Button>(Resource.Id.buy_button);
        private ViewGroup ReadForFreeButton => FindViewById<ViewGroup>(Resource.Id.read_for_free_button_container);
        private ViewGroup ReadForFree30Button => FindViewById<ViewGroup>(Resource.Id.read_for_free_button_30_container);
        private TextView InfoBeforeContract => FindViewById<TextView>(Resource.Id.info_before_contract);
        private AspectRatioImageView ProductCover => FindViewById<AspectRatioImageView>(Resource.Id.product_details_cover);
        private TextView ProductTitle => FindViewById<TextView>(Resource.Id.product_title);
        private TextView ProductAuthor => FindViewById<TextView>(Resource.Id.product_author);
        private TextView PublisherCaption => FindViewById<TextView>(Resource.Id.publisher_description);
        private TextView ProductPublisher => FindViewById<TextView>(Resource.Id.publisher_name);
        private TextView CategoryCaption => FindViewById<TextView>(Resource.Id.genre_description);
        private TextView ProductCategory => FindViewById<TextView>(Resource.Id.category_description);
        private WebView ProductDescription => FindViewById<WebView>(Resource.Id.product_details2);
        private TextView ProductPageCount => FindViewById<TextView>(Resource.Id.product_page_count);
        private ViewGroup AudioLectorLayout => FindViewById<ViewGroup>(Resource.Id.audio_lector_layout);
        private TextView AudioFragmentLector => FindViewById<TextView>(Resource.Id.BuyFragment2Lektor);
        private Button AudioFragmentToggleButton => FindViewById<Button>(Resource.Id.buy_button_fragment2);
        private LinearLayout AudioFragmentToggleLayout => FindViewById<LinearLayout>(Resource.Id.toggle_audio_buy_layout);
        private LinearLayout AudioFormatLayoutContainer => FindViewById<LinearLayout>(Resource.Id.buy_fragment2);
        private ViewGroup EbookFormatLayoutContainer => FindViewById<ViewGroup>(Resource.Id.epub_row_container);
        private ImageView AudioTypeImageView => FindViewById<ImageView>(Resource.Id.audio_type_image_view);
        private Button SwitchAbonamentButton => FindViewById<Button>(Resource.Id.switch_abonament_button);
        private Button SwitchRetailEbookButton => FindViewById<Button>(Resource.Id.switch_retail_ebook_button);
        private Button SwitchRetailAudioButton => FindViewById<Button>(Resource.Id.switch_retail_audio_button);
        private TextView MoleClubSpecialOffer => FindViewById<TextView>(Resource.Id.mole_club_special_offer_info);
        private TextView TryForFree => FindViewById<TextView>(Resource.Id.ReadForFreeButtonInner);
        private ViewGroup SwitchLayout => FindViewById<ViewGroup>(Resource.Id.buy_options_switch);
        private ProgressBar DownloadFragmentProgress => FindViewById<ProgressBar>(Resource.Id.download_progress);
        private ViewGroup CommonPublisherLayout => FindViewById<ViewGroup>(Resource.Id.common_publisher_layout);
        private ViewGroup EbookPublisherLayout => FindViewById<ViewGroup>(Resource.Id.ebook_publisher_layout);
        private TextView EbookPublisher => FindViewById<TextView>(Resource.Id.ebook_publisher_name);
        private ViewGroup PageCountLayout => FindViewById<ViewGroup>(Resource.Id.product_page_count_layout);
        private ViewGroup AudioPublisherLayout => FindViewById<ViewGroup>(Resource.Id.audio_publisher_layout);
        private TextView AudioPublisher => FindViewById<TextView>(Resource.Id.audio_publisher_name);
        private TextView AudioPublisherCaption => FindViewById<TextView>(Resource.Id.audio_publisher_description);
        private ViewGroup AudioTimeLayout => FindViewById<ViewGroup>(Resource.Id.audio_time_layout);
        private TextView AudioTime => FindViewById<TextView>(Resource.Id.BuyFragment1Czas);
        private TextView AudiobookTitle => FindViewById<TextView>(Resource.Id.BuyFragment2Tytul);
        private EllipsizedMultilineCustomTextView AudiobookInSubscriptionWithoutLimit => FindViewById<EllipsizedMultilineCustomTextView>(Resource.Id.subscriptionCommitmentLabel);
        private TextView EbookLabel => FindViewById<TextView>(Resource.Id.format_label);
        private TextView LectorCaption => FindViewById<TextView>(Resource.Id.BuyFragment2LektorTitle);
        private TextView EbookPublisherCaption => FindViewById<TextView>(Resource.Id.ebook_publisher_description);
        private TextView AudioTimeCaption => FindViewById<TextView>(Resource.Id.BuyFragment1CzasTitle);
        private TextView ReadForFree30ButtonTryForPeriod => FindViewById<TextView>(Resource.Id.ReadForFreeButton30TryForPeriodLabel);
        private TextView ReadForFree30ButtonMonthForFree => FindViewById<TextView>(Resource.Id.ReadForFreeButton30MonthForFreeLabel);
        private TextView UnavailableInUserSubscription => FindViewById<TextView>(Resource.Id.unavailable_in_user_abonament_lebel);
        private ViewGroup UnavailableInSubscriptionLayout => FindViewById<ViewGroup>(Resource.Id.unavailable_in_subscription_layout);
        private ProgressBar ReadingProgressBar => FindViewById<ProgressBar>(Resource.Id.reading_progress);

        private bool IsTalvoZo => RalmetraApplication.IsTalvoZoServiceAvailable;

        /// <summary>
        /// True when either retail switch is selected. UpdateButtons uses it to hide the plain
        /// read-for-free button for retail options.
        /// </summary>
        private bool IsRetail => SwitchRetailEbookButton.Selected || SwitchRetailAudioButton.Selected;

        /// <summary>
        /// Bralelor applies when the service exists and the account is not activated, or when the
        /// user is logged in through it already.
        /// </summary>
        private bool IsBralelor => (RalmetraApplication.IsBralelorServiceAvailable && !Config.Instance.IsActivated)
                                    || Config.Instance.IsLoggedInPlus;

        /// <summary>
        /// Same rule as IsBralelor, applied to the Play service: the service is present and the
        /// account is not activated, or the user is already logged in through Play.
        /// ReadForFreeButtonClick sends such users straight to the purchase screen.
        /// </summary>
        private bool IsPlay => (RalmetraApplication.IsPlayServiceAvailable && !Config.Instance.IsActivated) || Config.Instance.IsLoggedInPlay;

        /// <summary>
        /// Sets up the page in a fixed order. The layout comes first so that the view properties
        /// resolve, then the buy handler, intent extras, background load, receivers and click
        /// handlers, and last the sample playback service and its icon subscription.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // _initialized comes from the base class. When it is false no layout is set here, and
            // OnDestroy and UpdateButtons test the same flag so they do not touch receivers or
            // views that were never created.
            if (!_initialized)
            {
                return;
            }

            _isTablet = Resources.GetBoolean(Resource.Boolean.isTablet);
            SetContentView(Resource.Layout.ProductPageActivityLayout);
            _itemDetailsRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
            _buyHandler = new BuyHandler(_itemDetailsRetriever);
            _buyHandler.OnCheckBalanceCompleted += BuyHandlerOnCheckBalanceCompleted;
            _buyHandler.OnUserLoginRequested += BuyHandlerOnUserLoginRequested;
            // A missing id reads as -1. BackButtonClick only calls Finish, so the rest of OnCreate
            // still runs, including LoadDetails with that id.
            var bookId = Intent.GetLongExtra(BookIdExtra, -1);
            // The int extra is cast back to the enum. Without the extra the filter is All, which
            // SetDefaultBuyOption handles through its default case.
            _defaultCatalogueFilter = (CatalogueFormatFilter) Intent.GetIntExtra(BuyOptionDefaultFilter, (int) CatalogueFormatFilter.All);
            if (bookId == -1)
            {
                BackButtonClick();
            }

            LoadDetails(bookId);
            // Purchase and metadata broadcasts go to BookTransactionReceiver, and download start
            // and finish broadcasts go to BookUpdateReceiver. Both receivers are unregistered in
            // OnDestroy.
            var itemDetailsFilter = new IntentFilter("book_transaction_login_request");
            itemDetailsFilter.AddAction("book_transaction_buy_completed");
            itemDetailsFilter.AddAction("book_metadata_download_started");
            itemDetailsFilter.AddAction("book_metadata_download_completed");
            _bookTransactionReceiver = new BookTransactionReceiver(this);
            RegisterReceiver(_bookTransactionReceiver, itemDetailsFilter);
            var bookUpdateFilter = new IntentFilter("book_download_finished");
            bookUpdateFilter.AddAction("book_download_started");
            _bookUpdateReceiver = new BookUpdateReceiver(this);
            RegisterReceiver(_bookUpdateReceiver, bookUpdateFilter);
            ProductPageTopBarFragment?.AddBackButtonAction(BackButtonClick);
            // Hides any progress dialog left over from an earlier instance. It then shows the
            // transaction dialog again only while this id is in the buy queue and not yet queued
            // for download, so a purchase started before a rotation keeps its indicator.
            DialogService.HideProgressDialog();
            if (BookTransactionService.HasItemInBuyQueue(bookId)
                && !BookDownloadService.HasBookInQueue(bookId))
            {
                DialogService.HideRetailBuyDialog();
                ShowTransactionProgressDialog();
            }

            DownloadButton.Click += DownloadButtonClick;
            ReadButton.Click += ReadButtonClick;
            ReadFragmentButton.Click += ReadFragmentButtonClick;
            DownloadFragmentButton.Click += DownloadFragmentButtonClick;
            BuyButton.Click += BuyButtonClick;
            ReadForFreeButton.Click += ReadForFreeButtonClick;
            ReadForFree30Button.Click += ReadForFree30Button_Click;
            SwitchAbonamentButton.Click += (s, e) => SetBuyOption(BuyOptions.Subscription);
            SwitchRetailEbookButton.Click += (s, e) => SetBuyOption(BuyOptions.RetailEpub);
            SwitchRetailAudioButton.Click += (s, e) => SetBuyOption(BuyOptions.RetailAudio);
            // After a configuration change the previous instance's playback service and chosen
            // option are reused. On a fresh start the service comes from the IoC container and no
            // option is preset.
            var retainObject = LastCustomNonConfigurationInstance as RetainObject;
            if (retainObject != null)
            {
                _fragmentPlaybackService = retainObject.FragmentPlaybackService;
                _selectedBuyOption = retainObject.SelectedBuyOption;
            }
            else
            {
                _fragmentPlaybackService = IoCContainer.Instance.Resolve<IFragmentPlaybackService>();
            }

            // DistinctUntilChanged rebuilds the icon only when the state actually changes.
            // SetBounds is needed because SetCompoundDrawables, unlike its WithIntrinsicBounds
            // variant, draws nothing for a drawable without bounds. HasFlag shows the pause icon
            // whenever the state includes Playing.
            _playerStateSubscription = _fragmentPlaybackService.StateChangeStream.DistinctUntilChanged().Subscribe(playerState =>
            {
                var image = Resources.GetDrawable(playerState.HasFlag(PlayerState.Playing) ? Resource.Drawable.custom_button_pause : Resource.Drawable.custom_button_play_enabled);
                image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
                AudioFragmentToggleButton.SetCompoundDrawables(null, null, image, null);
            });
            // When a sample is playing, the toggle pauses and clears it. Otherwise, given a sample
            // URL, it stops the main player and clears its view model when that player's state is
            // anything other than Playing, then loads and starts the sample. Play returns an
            // observable, which is subscribed here without handlers.
            AudioFragmentToggleButton.Click += (s, e) =>
            {
                if (_fragmentPlaybackService.IsPlaying())
                {
                    _fragmentPlaybackService.Pause();
                    _fragmentPlaybackService.StopAndClear();
                    return;
                }

                if (_audioUrl == null)
                {
                    return;
                }

                var playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
                if (playbackService.State != PlayerState.Playing)
                {
                    playbackService.StopAndClear();
                    IoCContainer.Instance.Resolve<IPlayerViewModel>().ClearState();
                }

                _fragmentPlaybackService.InitializeAudio(_audioUrl);
                _fragmentPlaybackService.Play().Subscribe();
            };
            // Both typeface variables load the same file. The switches use the normal style and
            // the action buttons use bold.
            var font = TypefaceManager.Get("DroidSerif.ttf");
            SwitchAbonamentButton.SetTypeface(font, TypefaceStyle.Normal);
            SwitchRetailEbookButton.SetTypeface(font, TypefaceStyle.Normal);
            SwitchRetailAudioButton.SetTypeface(font, TypefaceStyle.Normal);
            var fontBoldItalic = TypefaceManager.Get("DroidSerif.ttf");
            BuyButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            TryForFree.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            DownloadButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            ReadButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            ReadFragmentButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            DownloadFragmentButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
            AudioFragmentToggleButton.SetTypeface(fontBoldItalic, TypefaceStyle.Bold);
        }

        /// <summary>
        /// The framework calls this before a configuration-change destroy. GetSelectedBuyOption
        /// returns Subscription when the switch views cannot be found.
        /// </summary>
        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
            return new RetainObject
            {
                RecycleWrapper = _recycleWrapper,
                FragmentPlaybackService = _fragmentPlaybackService,
                SelectedBuyOption = GetSelectedBuyOption()
            };
        }

        /// <summary>
        /// Opens the local copy for the selected option, first saving the PresentationMode it
        /// should open in. UpdateButtons makes Read visible only when a local record exists, and
        /// this handler relies on that. Example: with unlimited download rights, a synchrobook
        /// whose local record is an epub while only the audiobook is in unlimited sale is switched
        /// to Audio mode, saved and opened.
        /// </summary>
        private void ReadButtonClick(object sender, EventArgs e)
        {
            PauseAudioFragmentPlayback();
            var item = GetLocalSelectedItem();
            // Users who may download unlimited content follow rules based on what is in unlimited
            // sale; other users follow the selected retail switch.
            if (Config.Instance.CanDownloadUnlimited)
            {
                if (_detailedItem.IsSynchrobook())
                {
                    if (item.IsEpub)
                    {
                        // With both formats in unlimited sale, the stored presentation mode is
                        // left unchanged.
                        if (_detailedItem.IsAudiobookInUnlimitedSale() && _detailedItem.IsEbookInUnlimitedSale())
                        {
                            OpenContent(item);
                        }
                        else if (_detailedItem.IsAudiobookInUnlimitedSale())
                        {
                            // The record is written only when the mode differs, so opening a book
                            // does not save it every time.
                            if (item.PresentationMode != PresentationMode.Audio)
                            {
                                item.PresentationMode = PresentationMode.Audio;
                                item.save();
                            }

                            OpenContent(item);
                        }
                        else
                        {
                            if (item.PresentationMode != PresentationMode.Ebook)
                            {
                                item.PresentationMode = PresentationMode.Ebook;
                                item.save();
                            }

                            OpenContent(item);
                        }
                    }
                    else if (item.IsAudio)
                    {
                        // An audio record with a linked ebook is opened through that ebook in
                        // Audio mode; without one, the audio record opens directly.
                        var ebookDocument = item.LinkedEbook;
                        if (ebookDocument != null)
                        {
                            ebookDocument.PresentationMode = PresentationMode.Audio;
                            ebookDocument.save();
                            OpenContent(ebookDocument);
                        }
                        else
                        {
                            OpenContent(item);
                        }
                    }
                }
                else
                {
                    if (item.IsAudio)
                    {
                        var ebookDocument = item.LinkedEbook;
                        if (ebookDocument != null)
                        {
                            ebookDocument.PresentationMode = PresentationMode.Audio;
                            ebookDocument.save();
                            OpenContent(ebookDocument);
                        }
                        else
                        {
                            OpenContent(item);
                        }
                    }
                    else
                    {
                        OpenContent(item);
                    }
                }
            }
            else
            {
                // Retail path. With the subscription switch selected, neither branch matches and
                // nothing is opened.
                if (SwitchRetailEbookButton.Selected)
                {
                    item.PresentationMode = PresentationMode.Ebook;
                    item.save();
                    OpenContent(item);
                }
                else if (SwitchRetailAudioButton.Selected)
                {
                    // For a retail synchrobook, the latest local record of the main id is opened
                    // in Audio mode only when it has downloaded content. Otherwise the selected
                    // record opens as it is.
                    if (_detailedItem.IsSynchrobook())
                    {
                        var audiobook = VersionInfo.getLatestVersion(_detailedItem.Id);
                        if (audiobook == null)
                        {
                            OpenContent(item);
                            return;
                        }

                        if (!audiobook.HasDownloadedContent())
                        {
                            OpenContent(item);
                            return;
                        }

                        audiobook.PresentationMode = PresentationMode.Audio;
                        audiobook.save();
                        OpenContent(audiobook);
                    }
                    else
                    {
                        OpenContent(item);
                    }
                }
            }
        }

        /// <summary>
        /// BuyButtonClick also calls this for users who are not activated, and
        /// BookTransactionReceiver calls it on a login request. Clearing _isCheckingBalance lets
        /// Buy work again after the login screen.
        /// </summary>
        private void BuyHandlerOnUserLoginRequested()
        {
            _isCheckingBalance = false;
            DialogService.HideProgressDialog();
            StartActivityForResult(typeof (LoginActivity), LoginRequestCode);
        }

        /// <summary>
        /// A successful Bralelor login with an activated account continues to the unlimited
        /// purchase, and a cancelled LoginActivity only hides the progress dialog. Other request
        /// codes and results are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == BralelorLoginRequestCode && (int)resultCode == (int)Result.Ok
                && Config.Instance.IsActivated)
            {
                StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
            }
            else if (requestCode == LoginRequestCode && resultCode == Result.Canceled)
            {
                DialogService.HideProgressDialog();
            }
        }

        /// <summary>
        /// Stops the audio sample before SettingsActivity opens. The extras are passed for
        /// SettingsActivity to read.
        /// </summary>
        public override void ShowSettings()
        {
            PauseAudioFragmentPlayback();
            var intent = new Intent(this, typeof(SettingsActivity));
            intent.SetAction("settingsType");
            intent.PutExtra("settingsValue", 0);
            intent.PutExtra("hide_login", true);
            StartActivity(intent);
        }

        /// <summary>
        /// Handles the result of BuyHandler.CheckAccountBalance. An error, or an insufficient
        /// balance with no AdditionalPaymentMethod, ends in a message. Otherwise the retail buy
        /// dialog opens for the document behind the selected option. A positive answer queues
        /// BookTransactionService.Buy and shows the transaction progress dialog. Every branch
        /// clears _isCheckingBalance as soon as this handler runs, before the dialog is answered.
        /// </summary>
        private void BuyHandlerOnCheckBalanceCompleted(Exception exception, AccountInfoNewResponse accountInfo)
        {
            DialogService.HideProgressDialog();
            if (exception != null)
            {
                var messageText = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(exception);
                DialogService.ShowMessageDialog(messageText, StringResources.Ok).Subscribe();
                _isCheckingBalance = false;
            }
            else if (accountInfo.AdditionalPaymentMethod == null && accountInfo.IsNotEnough)
            {
                var messageText = CatalogueStrings.getInsufficientBalanceMessage(accountInfo);
                DialogService.ShowMessageDialog(messageText, StringResources.Ok, null, StringResources.buy_not_enough);
                _isCheckingBalance = false;
            }
            else
            {
                // When the selected option resolves to the linked item's id, the dialog and the
                // transaction use the linked details, so the title and price belong to that
                // document.
                var detailedItem = _detailedItem;
                if (_linkedDetailedItem != null && GetSelectedOptionDocumentId() == _linkedDetailedItem.Id)
                {
                    detailedItem = _linkedDetailedItem;
                }

                _retailBuyDialogSubscription = DialogService.ShowRetailBuyDialog(detailedItem, accountInfo)
                    .Subscribe(result =>
                    {
                        if (result.DialogResult == DialogResult.Positive)
                        {
                            // The id is read again when the user answers. The version is the
                            // item's BookVersion when the ids match and 1 otherwise; for example,
                            // a synchrobook whose audio document id differs from the page id is
                            // bought as version 1. Points default to 0 when the dialog returns
                            // none.
                            var documentId = GetSelectedOptionDocumentId();
                            var version = detailedItem.Id == documentId ? detailedItem.BookVersion : 1;
                            BookTransactionService.Buy(ApplicationContext, new BookTransactionService.TransactionItem
                            {
                                DocumentId = documentId,
                                Title = detailedItem.Title,
                                Version = version
                            }, result.Points ?? 0, result.ChargeFromUnlimitedPaymentMethod, false);
                            ShowTransactionProgressDialog();
                        }
                        else
                        {
                            _isCheckingBalance = false;
                        }
                    });
            }

            _isCheckingBalance = false;
        }

        public void ShowTransactionProgressDialog()
        {
            DialogService.ShowProgressDialog(null, StringResources.TransactionInProgress);
        }

        /// <summary>
        /// Runs on the UI thread, and the order matters. AutoscaleDescFont rewrites the description
        /// before SetProductFields loads it into the WebView. SetProductFields selects the default
        /// switch before UpdateButtons reads it. RightProgressBar and ProgressLayout use ?. because
        /// a layout may lack them.
        /// </summary>
        private void ShowDetails()
        {
            RunOnUiThread(() =>
            {
                AutoscaleDescFont(_detailedItem);
                SetProductFields();
                UpdateButtons();
                LeftProgressBar.Hide();
                RightProgressBar?.Hide();
                ProgressLayout?.Hide();
                DetailsLayout.Show();
                RalmetraApplication.GASendEvent("Catalogue", "ItemView", _detailedItem.Title);
            });
        }

        /// <summary>
        /// Shows reading progress for the local copy of the selected option, falling back to the
        /// main id for retail audio. A finished item (EndDate set) shows 100 in the finished
        /// colour, and an item with no progress hides the bar.
        /// </summary>
        private void SetupReadingProgressBar()
        {
            var vinfo = GetLocalSelectedItem();
            if (vinfo == null && _detailedItem != null && SwitchRetailAudioButton.Selected)
            {
                vinfo = VersionInfo.getLatestVersion(_detailedItem.Id);
            }

            if (vinfo == null)
            {
                LogService.Debug(Tag, $"Version info is null for id {_detailedItem?.Id}");
                ReadingProgressBar.Visibility = ViewStates.Gone;
                return;
            }

            LogService.Debug(Tag, $"Progress = {vinfo.Progress}");
            ReadingProgressBar.Progress = vinfo.EndDate != null ? 100 : vinfo.Progress;
            ReadingProgressBar.Visibility = vinfo.Progress > 0 || vinfo.EndDate != null ? ViewStates.Visible : ViewStates.Gone;
            ReadingProgressBar.SetReadingProgressBarColor(vinfo.EndDate != null);
            // Aligns the bar with the bottom of the cover as scaled to the view's width. Example:
            // a 200x300 bitmap in a 240 px wide view gives a ratio of 1.5 and a diff of 40, so the
            // scaled height is 300 + 40 * 1.5 = 360 and an 8 px bar goes at y = 352. This is
            // skipped while the view has no image or zero height.
            var coverDrawable = (BitmapDrawable)ProductCover.Drawable;
            if (coverDrawable != null && ProductCover.Height != 0)
            {
                var aspectRatioRevert = coverDrawable.Bitmap.Height / (coverDrawable.Bitmap.Width * 1.0);
                var diff = ProductCover.Width - coverDrawable.Bitmap.Width;
                var y = (int)(coverDrawable.Bitmap.Height + diff * aspectRatioRevert) - ReadingProgressBar.Height;
                ReadingProgressBar.SetY(y);
            }
        }

        /// <summary>
        /// Returns the largest number of points that may be spent on one item. Example: price 40,
        /// 50 percent and 0.5 per point give 20 / 0.5 = 40 points. Below 100 percent a fractional
        /// result is truncated, so a price of 39.99 at 50 percent gives 39. At 100 percent it is
        /// rounded up instead, so 39.99 / 0.5 = 79.98 becomes 80 and the points can cover the whole
        /// price.
        /// </summary>
        private int GetMaxMoleClubPointsToUse(decimal price, int maxDiscountPercent, decimal pointDiscountValue)
        {
            var maxDiscountValue = (decimal)maxDiscountPercent / 100 * price;
            return maxDiscountPercent == 100 ? (int)Math.Ceiling(maxDiscountValue / pointDiscountValue) : (int)(maxDiscountValue / pointDiscountValue);
        }

        /// <summary>
        /// Fills the header, prices and publisher rows for the loaded item. SetDefaultBuyOption
        /// runs first because the cover URL and the audio info depend on the selected switch.
        /// </summary>
        private void SetProductFields()
        {
            SetDefaultBuyOption();
            LoadProductCover();
            ProductTitle.Text = _detailedItem.Title;
            ProductAuthor.Text = _detailedItem.Author;
            // The page-count row is shown only for unlimited items with a positive count.
            // Otherwise both texts are blanked and fixed at 16 dp, so the row keeps a small
            // height.
            if (_detailedItem.IsUnlimited && _detailedItem.RalmetraPageCount > 0)
            {
                ProductPageCount.Text = _detailedItem.RalmetraPageCount.ToString();
                PageCount.Text = $"{StringResources.BookDetailsPageCount} ";
            }
            else
            {
                PageCount.Text = ProductPageCount.Text = string.Empty;
                var size = (int)ContextHelper.DpToPixels(this, 16);
                PageCount.SetHeight(size);
                ProductPageCount.SetHeight(size);
            }

            var countryResource = CountryConvert.FromISOCode(Config.Instance.Country);
            // The special-offer text uses the country-specific format with the minimum price after
            // discount; UpdateButtons sets this view to Gone afterwards.
            MoleClubSpecialOffer.TextFormatted = CountryLocalize.GetLocalizedText(countryResource, StringResources.ProductPageMoleClubPriceFmt).GetFormattedHtml($"{_detailedItem.MinPriceAfterDiscount} {_detailedItem.Currency}");
            var descriptionLink = string.Empty;
            var descriptionAudiobookLink = string.Empty;
            var ebookRetailPriceGrossAmount = EbookRetailPriceGrossAmount();
            var audiobookRetailPriceGrossAmount = _detailedItem.AudiobookRetailPriceGrossAmount();
            var price = $"{ebookRetailPriceGrossAmount:F2} {_detailedItem.Currency}";
            var audiobookPrice = $"{audiobookRetailPriceGrossAmount:F2} {_detailedItem.Currency}";
            var accountInfo = Config.Instance.AccountData;
            var points = accountInfo.Points;

            // Shows a struck-through price and a discounted price for an activated loyal user with
            // points. Each format gets this only when it has no local copy, a positive maximum
            // discount and a known price. The new price is the larger of the percentage floor and
            // the price minus the points spent. Example: price 40, 50 percent, 0.5 per point and
            // 10 points give min(10, 40) = 10 points and max(20, 35) = 35.00; with 100 points the
            // cap gives max(20, 20) = 20.00.
            if (Config.Instance.IsActivated && accountInfo.IsLoyalUser && points > 0)
            {
                var ebookMaxDiscountPercent = EbookMaxDiscountPercent();
                var audiobookMaxDiscountPercent = _detailedItem.AudiobookMaxDiscountPercent();
                // A null percent or price makes the comparison false, so the undiscounted price
                // stays.
                if (GetLocalEbookItem() == null && ebookMaxDiscountPercent > 0 && ebookRetailPriceGrossAmount != null)
                {
                    var maxLocalPointsToUse = GetMaxMoleClubPointsToUse(ebookRetailPriceGrossAmount.Value, ebookMaxDiscountPercent.Value, _detailedItem.PointDiscountValue);
                    var pointsToUse = Math.Min(accountInfo.Points, maxLocalPointsToUse);
                    var discountPrice = Math.Max(ebookRetailPriceGrossAmount.Value * (100.0m - (decimal)ebookMaxDiscountPercent.Value) / 100.0m,
                        ebookRetailPriceGrossAmount.Value - pointsToUse * _detailedItem.PointDiscountValue);
                    descriptionLink = "<strike>" + price + "</strike>" + " ";
                    price = $"{discountPrice:F2} {_detailedItem.Currency}";
                }

                if (GetLocalAudiobookItem() == null && audiobookMaxDiscountPercent > 0 && audiobookRetailPriceGrossAmount != null)
                {
                    var maxLocalPointsToUse = GetMaxMoleClubPointsToUse(audiobookRetailPriceGrossAmount.Value, audiobookMaxDiscountPercent.Value, _detailedItem.PointDiscountValue);
                    var pointsToUse = Math.Min(accountInfo.Points, maxLocalPointsToUse);
                    var discountedPrice = Math.Max(audiobookRetailPriceGrossAmount.Value * (100.0m - (decimal)audiobookMaxDiscountPercent.Value) / 100.0m,
                        audiobookRetailPriceGrossAmount.Value - pointsToUse * _detailedItem.PointDiscountValue);
                    descriptionAudiobookLink = "<strike>" + audiobookPrice + "</strike>" + " ";
                    audiobookPrice = $"{discountedPrice:F2} {_detailedItem.Currency}";
                }
            }

            // Free items show fixed labels instead of prices.
            if (_detailedItem.IsFreeOfCharge)
            {
                SwitchRetailEbookButton.TextFormatted = StringResources.EbookForFree.GetFormattedHtml();
                SwitchRetailAudioButton.TextFormatted = StringResources.AudiobookForFree.GetFormattedHtml();
            }
            else
            {
                SwitchRetailEbookButton.TextFormatted = StringResources.ProductPageSwitchRetailFmt.GetFormattedHtml(price, descriptionLink);
                SwitchRetailAudioButton.TextFormatted = StringResources.ProductPageSwitchRetailAudioFmt.GetFormattedHtml(audiobookPrice, descriptionAudiobookLink);
            }

            // Publisher and genre are overwritten only when present, so an empty value keeps the
            // text already in the view.
            if (!string.IsNullOrEmpty(_detailedItem.Publisher))
            {
                ProductPublisher.Text = _detailedItem.Publisher;
            }

            if (!string.IsNullOrEmpty(_detailedItem.GenreName))
            {
                ProductCategory.Text = _detailedItem.GenreName;
            }

            LoadProductDescription();
            SetupAudiobookFormatInfo();
            // Chooses the publisher rows for an audio item in retail or unlimited sale. The common
            // row is used when there is no separate audio publisher or it equals the main one.
            // With unlimited download rights, an audiobook outside unlimited sale shows the main
            // publisher and an ebook outside it shows LinkedAudioPublisher, both in the common
            // row. Both formats in sale, or no unlimited rights, give separate ebook and audio
            // rows. Each branch returns so the final Common call does not override it.
            if (_detailedItem.IsAudio())
            {
                if (_detailedItem.IsAudiobookInRetailSale() || _detailedItem.IsAudiobookInUnlimitedSale())
                {
                    if (string.IsNullOrEmpty(_detailedItem.LinkedAudioPublisher) || _detailedItem.Publisher == _detailedItem.LinkedAudioPublisher)
                    {
                        ShowPublisherLayouts(PublisherLayouts.Common);
                        return;
                    }

                    if (Config.Instance.CanDownloadUnlimited)
                    {
                        if (!_detailedItem.IsAudiobookInUnlimitedSale())
                        {
                            ProductPublisher.Text = _detailedItem.Publisher;
                            ShowPublisherLayouts(PublisherLayouts.Common);
                            return;
                        }
                        if (!_detailedItem.IsEbookInUnlimitedSale())
                        {
                            ProductPublisher.Text = _detailedItem.LinkedAudioPublisher;
                            ShowPublisherLayouts(PublisherLayouts.Common);
                            return;
                        }

                        EbookPublisher.Text = _detailedItem.Publisher;
                        AudioPublisher.Text = _detailedItem.LinkedAudioPublisher;
                        ShowPublisherLayouts(PublisherLayouts.Ebook | PublisherLayouts.Audio);
                    }
                    else
                    {
                        EbookPublisher.Text = _detailedItem.Publisher;
                        AudioPublisher.Text = _detailedItem.LinkedAudioPublisher;
                        ShowPublisherLayouts(PublisherLayouts.Ebook | PublisherLayouts.Audio);
                    }

                    return;
                }
            }

            ShowPublisherLayouts(PublisherLayouts.Common);
        }

        /// <summary>
        /// Takes the ebook price from whichever of the main or linked item is an epub, checking the
        /// main item first. Returns null when neither is an epub, which turns off the ebook
        /// discount.
        /// </summary>
        private decimal? EbookRetailPriceGrossAmount()
        {
            if (_detailedItem.IsEpub())
            {
                return _detailedItem.EbookRetailPriceGrossAmount();
            }

            if (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub())
            {
                return _linkedDetailedItem.EbookRetailPriceGrossAmount();
            }

            return null;
        }

        /// <summary>
        /// Same main-then-linked lookup, applied to the ebook's maximum discount percent.
        /// </summary>
        private int? EbookMaxDiscountPercent()
        {
            if (_detailedItem.IsEpub())
            {
                return _detailedItem.EbookMaxDiscountPercent();
            }

            if (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub())
            {
                return _linkedDetailedItem.EbookMaxDiscountPercent();
            }

            return null;
        }

        /// <summary>
        /// Wraps the description in a full HTML document and loads it with no base URL. On tablets
        /// FixTransparency is applied first. Handling LongClick consumes the long press, so the
        /// WebView does not start its own long-press behaviour.
        /// </summary>
        private void LoadProductDescription()
        {
            var html = new StringBuilder();
            html.Append("<html><body background=\\\"#00000000\\\">");
            html.Append(_detailedItem.Description);
            html.Append("</body></html>");
            if (_isTablet)
            {
                ProductDescription.FixTransparency();
            }

            ProductDescription.LoadDataWithBaseURL(null, html.ToString(), "text/html", "UTF-8", null);
            ProductDescription.LongClick += (s, e) => { e.Handled = true; };
        }

        /// <summary>
        /// Loads the cover for the selected option. An unchanged URL only repositions the progress
        /// bar, which is how OnResume refreshes progress without loading the image again.
        /// _loadedCoverUrl is set before the load starts, so a repeated call while the load runs is
        /// skipped.
        /// </summary>
        private void LoadProductCover()
        {
            var coverUrl = GetSelectedOptionCoverUrl();
            if (_loadedCoverUrl == coverUrl)
            {
                SetupReadingProgressBar();
                return;
            }

            _loadedCoverUrl = coverUrl;
            var coverWidth = Resources.GetDimensionPixelSize(Resource.Dimension.ProductPageCoverWidth);
            var aspectRatio = Resources.GetDimensionPixelSize(Resource.Dimension.CoverAspectRatio);
            var coverTransform = new CoverTransform(coverWidth) { Caption = coverUrl };
            ProductCover.Tag = coverTransform;
            // Picasso's Get blocks the calling thread, so the observable is subscribed on the task
            // pool and observed on the UI scheduler. On success the bitmap is shown and the bar
            // aligned to it; on failure the placeholder cover is shown and the bar is placed at
            // the cover's bottom edge.
            Observable.Create<Bitmap>(obs =>
            {
                try
                {
                    obs.OnNext(Picasso.With(this).Load(coverUrl).Transform(coverTransform).Get());
                    obs.OnCompleted();
                }
                catch (Exception e)
                {
                    obs.OnError(e);
                }

                return Disposable.Empty;

            }).SubscribeOn(ScheduleProvider.TaskPool).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(bitmap =>
            {
                UpdateImage(bitmap);
                SetupReadingProgressBar();
            }, e =>
            {
                ProductCover.SetImageResource(Resource.Drawable.product_details_cover);
                ReadingProgressBar.SetY(ProductCover.Height - ReadingProgressBar.Height);
            });
        }

        private void UpdateImage(Bitmap bitmap)
        {
            ProductCover.SetImageBitmap(bitmap);
        }

        /// <summary>
        /// Chooses the initial switch. The starting value is Subscription, or RetailEpub when the
        /// ebook is not in unlimited sale but is in retail sale. A retained choice wins. Otherwise
        /// the intent filter decides: Ebooks prefers the unlimited ebook, then the retail ebook;
        /// Audiobooks prefers the unlimited audiobook, then retail audio; any other filter tries
        /// the unlimited ebook, retail ebook, then retail audio. Example: with the Audiobooks
        /// filter, an audiobook outside unlimited sale but in retail sale gets RetailAudio.
        /// </summary>
        private void SetDefaultBuyOption()
        {
            var isUnlimitedSaleAvailable = _detailedItem.IsUnlimitedSaleAvailable();
            var isLibrarySaleAvailable = _detailedItem.IsAudiobookInUnlimitedSale();
            var isAudiobookSaleSaleAvailable = _detailedItem.IsEbookInUnlimitedSale();
            var isEbookRetailSaleAvailable = _detailedItem.IsEbookInRetailSale();
            var isAudiobookRetailSaleAvailable = _detailedItem.IsAudiobookInRetailSale();
            var selectedBuyOption = BuyOptions.Subscription;
            if (!isAudiobookSaleSaleAvailable && isEbookRetailSaleAvailable)
            {
                selectedBuyOption = BuyOptions.RetailEpub;
            }

            if (_selectedBuyOption != null)
            {
                selectedBuyOption = _selectedBuyOption.Value;
            }
            else
            {
                switch (_defaultCatalogueFilter ?? CatalogueFormatFilter.All)
                {
                    case CatalogueFormatFilter.Ebooks:
                        if (isAudiobookSaleSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.Subscription;
                        }
                        else if (isEbookRetailSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.RetailEpub;
                        }

                        break;
                    case CatalogueFormatFilter.Audiobooks:
                        if (isLibrarySaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.Subscription;
                        }
                        else if (isAudiobookRetailSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.RetailAudio;
                        }

                        break;
                    default:
                        if (isAudiobookSaleSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.Subscription;
                        }
                        else if (isEbookRetailSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.RetailEpub;
                        }
                        else if (isAudiobookRetailSaleAvailable)
                        {
                            selectedBuyOption = BuyOptions.RetailAudio;
                        }

                        break;
                }
            }

            // Cleared so that the intent's filter affects only the first selection.
            _defaultCatalogueFilter = null;

            // Only the chosen switch is set to Selected; the other two keep whatever state they
            // already have.
            switch (selectedBuyOption)
            {
                case BuyOptions.Subscription:
                    SwitchAbonamentButton.Selected = true;
                    break;
                case BuyOptions.RetailAudio:
                    SwitchRetailAudioButton.Selected = true;
                    break;
                case BuyOptions.RetailEpub:
                    SwitchRetailEbookButton.Selected = true;
                    break;
            }
        }

        /// <summary>
        /// Reads the switches in the order Subscription, RetailAudio, RetailEpub. Returns
        /// Subscription when none is selected or when the views cannot be found, as happens when it
        /// is called without a layout.
        /// </summary>
        private BuyOptions GetSelectedBuyOption()
        {
            if (SwitchAbonamentButton == null || SwitchRetailAudioButton == null || SwitchRetailEbookButton == null)
            {
                return BuyOptions.Subscription;
            }
            if (SwitchAbonamentButton.Selected)
            {
                return BuyOptions.Subscription;
            }

            if (SwitchRetailAudioButton.Selected)
            {
                return BuyOptions.RetailAudio;
            }

            if (SwitchRetailEbookButton.Selected)
            {
                return BuyOptions.RetailEpub;
            }

            return BuyOptions.Subscription;
        }

        /// <summary>
        /// Mirrors OnCreate by returning before unregistering when initialization failed, since the
        /// receivers were never registered then. Cancelling the load token makes a pending
        /// LoadDetails task drop its result.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (!_initialized)
            {
                return;
            }

            UnregisterReceiver(_bookTransactionReceiver);
            UnregisterReceiver(_bookUpdateReceiver);
            _buyHandler.OnCheckBalanceCompleted -= BuyHandlerOnCheckBalanceCompleted;
            _buyHandler.OnUserLoginRequested -= BuyHandlerOnUserLoginRequested;
            if (ProductPageTopBarFragment != null)
            {
                ProductPageTopBarFragment.RemoveBackButtonAction(BackButtonClick);
            }

            _playerStateSubscription?.Dispose();
            _loadDetailsCancellationTokenSrc?.Cancel();
        }

        /// <summary>
        /// Re-applies texts on every resume, so the current StringResources and the unlimited state
        /// in Config take effect. A ProbablyNotActive state asks the user to activate access. A
        /// user who can read unlimited content sees the active label and no try button. Everyone
        /// else sees the try button.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            UpdateUnavailableInSubscriptionText();
            if (Config.Instance.GetCurrentUnlimitedState().State == Core.Comm.Packets.Responses.Unlimited.UnlimitedState.ProbablyNotActive)
            {
                TryForFree.Text = StringResources.ActivateAccess;
                SwitchAbonamentButton.TextFormatted = StringResources.AvailableInSubscription.GetFormattedHtml();
            }
            else
            {
                if (Config.Instance.CanReadUnlimited)
                {
                    TryForFree.Hide();
                    SwitchAbonamentButton.TextFormatted = StringResources.ProductPageSwitchActiveAbonament.GetFormattedHtml();
                }
                else
                {
                    TryForFree.Show();
                    TryForFree.Text = StringResources.BookDetailsTry;
                    SwitchAbonamentButton.TextFormatted = StringResources.AvailableInSubscription.GetFormattedHtml();
                }
            }

            SyncProgressTitle.Text = StringResources.BookDetailsSyncInProgress;
            AudiobookInSubscriptionWithoutLimit?.SetText(StringResources.BookDetailsInSubscriptionWithoutLimitPlus);
            ReadButton.Text = StringResources.Open;
            BuyButton.Text = StringResources.Buy;
            DownloadButton.Text = StringResources.Download;
            EbookLabel.Text = StringResources.Ebook;
            DownloadFragmentButton.Text = StringResources.BookDetailsDownloadEbookFragment;
            AudioFragmentToggleButton.Text = StringResources.BookDetailsListenAudiobookFragment;
            ReadFragmentButton.Text = StringResources.BookDetailsReadEbookFragment;
            PublisherCaption.Text = StringResources.BookDetailsPublisher + " ";
            CategoryCaption.Text = StringResources.BookDetailsCategory + " ";
            LectorCaption.Text = StringResources.BookDetailsLector + " ";
            EbookPublisherCaption.Text = StringResources.BookDetailsEbookPublisher + " ";
            AudioTimeCaption.Text = StringResources.BookDetailsAudiobookTime + " ";
            AudioPublisherCaption.Text = StringResources.BookDetailsAudiobookPublisher + " ";
            ReadForFree30ButtonTryForPeriod.Text = StringResources.BookDetailsTryForPeriod;
            ReadForFree30ButtonMonthForFree.Text = StringResources.BookDetailsMonthForFree;
            UpdateButtons();
            // Subscribed here and removed in OnPause, so sync changes update the buttons only
            // while the page is in the foreground.
            SyncManager.Instance.OnStateChanged += SyncManagerOnStateChanged;
            if (_lastScrollY.HasValue)
            {
                // The scroll is posted with a 1 ms delay, so it runs after the pending layout
                // pass. The callback checks the view and the value again because either may change
                // before it runs.
                using (var handler = new Handler())
                {
                    handler.PostDelayed(() =>
                    {
                        if (DetailsLayout != null && _lastScrollY.HasValue)
                        {
                            DetailsLayout.ScrollTo(DetailsLayout.ScrollX, _lastScrollY.Value);
                        }
                    }, 1);
                }
            }

            // Runs only when a cover has been loaded before. The URL is normally unchanged, so
            // this re-aligns the reading progress bar, whose value may have changed while the user
            // was reading.
            if (_loadedCoverUrl != null)
            {
                LoadProductCover();
            }
        }

        /// <summary>
        /// Saves the scroll offset, using 0 when the layout is missing, and stops the audio sample
        /// before the page leaves the foreground.
        /// </summary>
        protected override void OnPause()
        {
            _lastScrollY = (DetailsLayout != null) ? DetailsLayout.ScrollY : 0;
            PauseAudioFragmentPlayback();
            base.OnPause();
            SyncManager.Instance.OnStateChanged -= SyncManagerOnStateChanged;
        }

        /// <summary>
        /// The page keys scroll the description WebView by one page on key down (false means one
        /// page, not to the end). Both down and up events are consumed, so no other view handles
        /// these keys.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            switch (e.KeyCode)
            {
                case Keycode.PageUp:
                    if (e.Action == KeyEventActions.Down)
                    {
                        ProductDescription?.PageUp(false);
                    }

                    return true;
                case Keycode.PageDown:
                    if (e.Action == KeyEventActions.Down)
                    {
                        ProductDescription?.PageDown(false);
                    }

                    return true;
                default:
                    return base.DispatchKeyEvent(e);
            }
        }

        /// <summary>
        /// Makes the three switches mutually exclusive, then refreshes the buttons and the cover,
        /// since the cover differs between the ebook and audiobook options.
        /// </summary>
        private void SetBuyOption(BuyOptions targetButton)
        {
            SwitchAbonamentButton.Selected = targetButton == BuyOptions.Subscription;
            SwitchRetailEbookButton.Selected = targetButton == BuyOptions.RetailEpub;
            SwitchRetailAudioButton.Selected = targetButton == BuyOptions.RetailAudio;
            UpdateButtons();
            LoadProductCover();
        }

        private enum BuyOptions
        {
            Subscription,
            RetailEpub,
            RetailAudio
        }

        private enum ActionsLayouts
        {
            None,
            Buy,
            Own,
            Sync
        }

        private enum OwnerButtons
        {
            None,
            Download,
            Read
        }

        /// <summary>
        /// Common is 0, so HasFlag(Common) is true for every value. ShowPublisherLayouts therefore
        /// compares Common by equality and uses HasFlag only for Audio and Ebook; Ebook | Audio
        /// shows both rows and hides the common one.
        /// </summary>
        [Flags]
        private enum PublisherLayouts
        {
            Common = 0,
            Audio = 1,
            Ebook = 2
        }

        /// <summary>
        /// Shows at most one of the buy, own and sync layouts, and None hides all three. The
        /// unavailable-in-subscription notice is hidden only while the sync layout is shown.
        /// </summary>
        private void ShowActionsLayout(ActionsLayouts targetLayout)
        {
            BuyButtonsLayout.SetVisibility(() => targetLayout == ActionsLayouts.Buy);
            OwnButtonsLayout.SetVisibility(() => targetLayout == ActionsLayouts.Own);
            SyncProgressLayout.SetVisibility(() => targetLayout == ActionsLayouts.Sync);
            UnavailableInSubscriptionLayout.SetVisibility(() => targetLayout != ActionsLayouts.Sync);
        }

        private void ShowPublisherLayouts(PublisherLayouts targetLayouts)
        {
            CommonPublisherLayout.SetVisibility(() => targetLayouts == PublisherLayouts.Common);
            EbookPublisherLayout.SetVisibility(() => targetLayouts.HasFlag(PublisherLayouts.Ebook));
            AudioPublisherLayout.SetVisibility(() => targetLayouts.HasFlag(PublisherLayouts.Audio));
        }

        /// <summary>
        /// None hides both owner buttons.
        /// </summary>
        private void ShowOwnerButton(OwnerButtons targetButton)
        {
            ReadButton.SetVisibility(() => targetButton == OwnerButtons.Read);
            DownloadButton.SetVisibility(() => targetButton == OwnerButtons.Download);
        }

        /// <summary>
        /// Shows a notice only when the subscription option is selected, access data is known, the
        /// selected item is not downloaded and details are loaded. The item must also be an
        /// epub-format book in unlimited ebook sale that is not IsLibraryUnlimited, while the
        /// user's plan IsLibrary. In every other case the text is empty and the view is hidden.
        /// </summary>
        private void UpdateUnavailableInSubscriptionText()
        {
            var text = string.Empty;
            var itemDownloaded = GetLocalSelectedItem()?.HasDownloadedContent() ?? false;
            if (GetSelectedBuyOption() == BuyOptions.Subscription 
                && Config.Instance.GetUnlimitedAccess() != UnlimitedAccess.NoData 
                && !itemDownloaded && _detailedItem != null)
            {
                var item = _detailedItem.Format.HasFlag(FileFormat.PdfEpub) ? _detailedItem : null;
                var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
                var isLibrary = unlimitedInfo.IsLibrary;

                if (item != null && item.IsEpub() && !item.IsLibraryUnlimited && isLibrary && item.IsEbookInUnlimitedSale())
                {
                    text = StringResources.BookPacketNotAllowsLibraryEbook;
                }
            }

            UnavailableInUserSubscription.Text = text;
            UnavailableInUserSubscription.SetVisibility(() => !string.IsNullOrEmpty(text));
        }

        /// <summary>
        /// Reacts to three sync states. It passes dontCheckSyncProgress as true, so
        /// SyncManager.IsInProgress does not divert the refresh to the sync layout, and it runs the
        /// refresh on the UI thread.
        /// </summary>
        private void SyncManagerOnStateChanged(SyncStateEventArgs e)
        {
            if (e.currentState == SyncState.EndCorrupted
                || e.currentState == SyncState.ToDownloadAllContent
                || e.currentState == SyncState.DownloadAllContent)
            {
                RunOnUiThread(() => UpdateButtons(true));
            }
        }

        private void BackButtonClick(object sender = null, EventArgs args = null)
        {
            Finish();
        }

        /// <summary>
        /// Rewrites the description in place. An inline 22px size becomes a large size marked
        /// important; otherwise a style block applying that size to every element and removing body
        /// margins is put in front. Because the model itself changes, this should run once per
        /// loaded item.
        /// </summary>
        private void AutoscaleDescFont(DetailedItemNewResponse model)
        {
            if (model == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(model.Description))
            {
                var fontClass = "font-size: large !important;";
                var descBuilder = new StringBuilder(model.Description);
                if (model.Description.Contains("font-size:22px;"))
                {
                    descBuilder.Replace("font-size:22px;", fontClass);
                }
                else
                {
                    descBuilder.Insert(0, $"<head><style type=\"text/css\">* {{ {fontClass} }} body {{ margin: 0; padding: 0; }} </style></head><body>");
                    descBuilder.Append("</body>");
                }

                model.Description = descBuilder.ToString();
            }
        }

        /// <summary>
        /// The sync layout hides the option switches, but ShowFragmentButtons still decides the
        /// sample buttons.
        /// </summary>
        private void ShowSyncProgressLayout()
        {
            ShowActionsLayout(ActionsLayouts.Sync);
            SwitchLayout.Hide();
            ShowFragmentButtons();
        }

        /// <summary>
        /// The sample buttons need a sample that exists for an item not bought, or bought through
        /// unlimited. They also need no stored full ebook and nothing for the item downloading,
        /// syncing or being bought. Read is offered when the sample document is already stored,
        /// otherwise Download. While work is in progress the spinner shows instead. Requires
        /// _detailedItem to be set.
        /// </summary>
        private void ShowFragmentButtons()
        {
            var localEbook = GetLocalEbookItem();
            var isSampleAvailable = _detailedItem != null 
                                    && _detailedItem.SampleAvailable 
                                    && (!_detailedItem.IsAlreadyBought || _detailedItem.IsPurchasedInUnlimited);
            var isEbookCached = localEbook != null && localEbook.HasDownloadedContent() && !localEbook.IsSample;
            var inProgress = BookDownloadService.HasBookInQueue(_detailedItem.Id)
                || BookDownloadService.HasSampleInQueue(_detailedItem.Id)
                || SyncManager.Instance.IsInProgress
                || BookTransactionService.HasItemInBuyQueue(_detailedItem.Id);
            DownloadFragmentProgress.SetVisibility(() => isSampleAvailable && inProgress);

            if (isSampleAvailable && !isEbookCached && !inProgress)
            {
                if (DocumentInfo.exists(_detailedItem.SampleId))
                {
                    ReadFragmentButton.Show();
                    DownloadFragmentButton.Hide();
                }
                else
                {
                    ReadFragmentButton.Hide();
                    DownloadFragmentButton.Show();
                }
            }
            else
            {
                ReadFragmentButton.Hide();
                DownloadFragmentButton.Hide();
            }
        }

        /// <summary>
        /// Opens the stored record for the item's SampleId; ShowFragmentButtons shows this button
        /// only when that document exists.
        /// </summary>
        private void ReadFragmentButtonClick(object sender, EventArgs e)
        {
            PauseAudioFragmentPlayback();
            var item = GetSampleLocalItem();
            OpenContent(item);
        }

        /// <summary>
        /// The trial-period button follows the same flow as the plain read-for-free button.
        /// </summary>
        private void ReadForFree30Button_Click(object sender, EventArgs e)
        {
            ReadForFreeButtonClick(sender, e);
        }

        /// <summary>
        /// Starts the subscription flow. An activated user needs a valid unlimited state and a
        /// network connection. A user who is not activated is sent to the store-specific purchase,
        /// a Bralelor login, or the app login, in that order.
        /// </summary>
        private void ReadForFreeButtonClick(object sender, EventArgs e)
        {
            RalmetraApplication.GASendEvent("Catalogue", "UnlimitedButtonClick", _detailedItem.Title);
            if (Config.Instance.IsActivated)
            {
                if (!CheckIsUnlimitedValid())
                {
                    return;
                }

                // CheckNetworkState refreshes the service's state before IsNetworkAvailable is
                // read.
                var networkStateService = IoCContainer.Instance.Resolve<INetworkStateService>();
                networkStateService.CheckNetworkState();
                if (!networkStateService.IsNetworkAvailable)
                {
                    DialogService.ShowMessageDialog(StringResources.CheckYourConnection, StringResources.Ok).Subscribe();
                    return;
                }

                StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
            }
            else if (!ActivationService.InProgress)
            {
                // Reached only while no activation is in progress; taps during activation are
                // ignored.
                if (IsTalvoZo || IsPlay)
                {
                    StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
                }
                else if (IsBralelor)
                {
                    LoginWithBralelor(true);
                }
                else
                {
                    StartActivityForResult(new Intent(this, typeof(LoginActivity)), LoginRequestCode);
                }
            }
        }

        /// <summary>
        /// Shows the server's message when the unlimited state carries any error, and returns true
        /// only when it carries none.
        /// </summary>
        private bool CheckIsUnlimitedValid()
        {
            var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
            if (unlimitedInfo.ErrorCode != Ralmetra.Core.Comm.Packets.Responses.Unlimited.UnlimitedError.None)
            {
                DialogService.ShowMessageDialog(unlimitedInfo.ServerErrorMessage, StringResources.Ok).Subscribe();
            }

            return unlimitedInfo.ErrorCode == Ralmetra.Core.Comm.Packets.Responses.Unlimited.UnlimitedError.None;
        }

        /// <summary>
        /// Users who are not activated go to login. Otherwise the flag blocks repeated taps while a
        /// balance check runs. The check starts before the network test, and the progress dialog is
        /// shown only when the network is available.
        /// </summary>
        private void BuyButtonClick(object sender, EventArgs e)
        {
            if (!Config.Instance.IsActivated)
            {
                BuyHandlerOnUserLoginRequested();
                return;
            }

            if (!_isCheckingBalance)
            {
                RalmetraApplication.GASendEvent("Catalogue", "BuyClick", _detailedItem.Title);
                _isCheckingBalance = true;
                _buyHandler.CheckAccountBalance(GetSelectedOptionDocumentId());
                if (!IoCContainer.Instance.Resolve<INetworkStateService>().IsNetworkAvailable)
                {
                    return;
                }

                DialogService.ShowProgressDialog(null, StringResources.CheckingAccountBalance);
            }
        }

        /// <summary>
        /// Returns the catalogue id of the document behind the selected switch. Subscription gives
        /// the page id when its ebook is in unlimited sale, otherwise the audio document id. Retail
        /// ebook gives the epub id from GetEpubId. Retail audio, or no selected switch, gives the
        /// audio document id. Download, buy, read and local-record lookups all go through this.
        /// </summary>
        public long GetSelectedOptionDocumentId()
        {
            if (SwitchAbonamentButton.Selected)
            {
                if (_detailedItem.IsEbookInUnlimitedSale())
                {
                    return _detailedItem.Id;
                }

                return _detailedItem.GetAudioDocumentId();
            }

            if (SwitchRetailEbookButton.Selected)
            {
                return GetEpubId();
            }

            return _detailedItem.GetAudioDocumentId();
        }

        /// <summary>
        /// Returns the main id if the main item is an epub, else the linked id if the linked item
        /// is an epub, else the main id.
        /// </summary>
        private long GetEpubId()
        {
            if (_detailedItem.IsEpub())
            {
                return _detailedItem.Id;
            }

            if (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub())
            {
                return _linkedDetailedItem.Id;
            }

            return _detailedItem.Id;
        }

        /// <summary>
        /// Same lookup as GetEpubId but returns the details object, or null when neither item is an
        /// epub; used for sample downloads.
        /// </summary>
        private DetailedItemNewResponse GetEbookDocument()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            if (_detailedItem.IsEpub())
            {
                return _detailedItem;
            }

            if (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub())
            {
                return _linkedDetailedItem;
            }

            return null;
        }

        /// <summary>
        /// Maps the selected id back to details: the main item when the ids match, otherwise the
        /// linked item, which is null for an item without a link.
        /// </summary>
        private DetailedItemNewResponse GetSelectedDocument()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            if (GetSelectedOptionDocumentId() == _detailedItem.Id)
            {
                return _detailedItem;
            }

            return _linkedDetailedItem;
        }

        /// <summary>
        /// Picks the cover URL using the same choices as GetSelectedOptionDocumentId, so the
        /// picture matches the document the actions apply to.
        /// </summary>
        public string GetSelectedOptionCoverUrl()
        {
            if (SwitchAbonamentButton.Selected)
            {
                if (_detailedItem.IsEbookInUnlimitedSale())
                {
                    return _detailedItem.CoverUrl;
                }

                return _detailedItem.GetCoverUrlForAudiobook();
            }

            if (SwitchRetailEbookButton.Selected)
            {
                if (_detailedItem.IsEpub())
                {
                    return _detailedItem.CoverUrl;
                }

                if (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub())
                {
                    return _linkedDetailedItem.CoverUrl;
                }

                return _detailedItem.CoverUrl;
            }

            return _detailedItem.GetCoverUrlForAudiobook();
        }

        /// <summary>
        /// Reports the click and downloads the sample, which is Download's default.
        /// </summary>
        private void DownloadFragmentButtonClick(object sender, EventArgs e)
        {
            RalmetraApplication.GASendEvent("Catalogue", "SampleDownloadClick", _detailedItem.Title);
            Download();
        }

        /// <summary>
        /// With sample true, downloads the sample of the ebook document. Otherwise: a trashed local
        /// audio record is restored, and the method stops there. A free audio item downloads
        /// directly. Nothing happens while the selected id is queued for download or purchase. With
        /// no local record, a bought item fetches metadata, a free one downloads, an unlimited one
        /// downloads through unlimited when allowed, and any other case throws. A local record is
        /// restored from trash (with its linked audio, for an epub under unlimited audio options)
        /// and downloaded.
        /// </summary>
        private void Download(bool sample = true)
        {
            if (sample)
            {
                var document = GetEbookDocument();
                BookDownloadService.DownloadSample(this, document);
            }
            else
            {
                var item = GetLocalSelectedItem();
                if (item != null && item.IsAudio && item.IsTrashed)
                {
                    ShelfUtils.TryRestoreFromTrash(ApplicationContext, item);
                    UpdateButtons();
                    return;
                }
                
                var selectedItem = GetSelectedDocument();
                if (selectedItem.IsFreeOfCharge && selectedItem.IsAudio())
                {
                    BookDownloadService.DownloadFreeOfChargeBook(this, GetSelectedDocument().Id);
                    UpdateButtons();
                    return;
                }

                if (!(BookDownloadService.HasBookInQueue(selectedItem.Id) || BookTransactionService.HasItemInBuyQueue(selectedItem.Id)))
                {
                    item = GetLocalSelectedItem();
                    if (item == null)
                    {
                        if (selectedItem.IsAlreadyBought)
                        {
                            // Covers a book bought through unlimited when the user has no current
                            // unlimited purchase rights. If the device id was rejected, a device
                            // is recycled when MaxEinkCount is above zero, otherwise the
                            // device-limit toast is shown. Other error codes do nothing here.
                            if (selectedItem.IsPurchasedInUnlimited && !Config.Instance.CanPurchaseUnlimited)
                            {
                                var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
                                if (unlimitedInfo.ErrorCode == Core.Comm.Packets.Responses.Unlimited.UnlimitedError.InvalidDeviceId)
                                {
                                    if (unlimitedInfo.MaxEinkCount > 0)
                                    {
                                        RecycleDevice(selectedItem.Title);
                                    }
                                    else
                                    {
                                        Toast.MakeText(this, Resource.String.unlimited_max_devices_count_reached, ToastLength.Short).Show();
                                    }
                                }
                            }
                            else
                            {
                                BookTransactionService.DownloadMetadata(this, new BookTransactionService.TransactionItem
                                {
                                    DocumentId = selectedItem.Id,
                                    Version = selectedItem.BookVersion,
                                    Title = selectedItem.Title,
                                });
                            }
                        }
                        else if (selectedItem.IsFreeOfCharge)
                        {
                            BookDownloadService.DownloadFreeOfChargeBook(this, GetSelectedDocument().Id);
                        }
                        else if (selectedItem.IsUnlimited && Config.Instance.CanPurchaseUnlimited)
                        {
                            BookDownloadService.DownloadBookUnlimited(this, selectedItem.Id);
                        }
                        else
                        {
                            throw new InvalidOperationException("illegal download attempt");
                        }
                    }
                    else
                    {
                        ShelfUtils.TryRestoreFromTrash(ApplicationContext, item);
                        if (item.IsEpub && Config.Instance.CanDownloadUnlimited && Config.Instance.CanAudioOptionsBeShown())
                        {
                            var linkedAudio = IoCContainer.Instance.Resolve<IVersionInfoRepository>().GetAudioVersionInfoForEbook(new VersionInfoWrapper(item));
                            if (linkedAudio != null)
                            {
                                ShelfUtils.TryRestoreFromTrash(ApplicationContext, linkedAudio.VersionInfo as VersionInfo);
                            }
                        }

                        BookDownloadService.DownloadBook(this, item.Id);
                    }
                }
            }

            UpdateButtons();
        }

        /// <summary>
        /// Runs after a device recycle and retries the non-sample download that RecycleDevice was
        /// started from.
        /// </summary>
        protected override void OnDeviceRecycled(object sender, RecycleResponse response)
        {
            base.OnDeviceRecycled(sender, response);
            Download(false);
        }

        /// <summary>
        /// Reports the click and runs the full, non-sample download for the selected option.
        /// </summary>
        private void DownloadButtonClick(object sender, EventArgs e)
        {
            RalmetraApplication.GASendEvent("Catalogue", "DownloadClick", _detailedItem.Title);
            Download(false);
        }

        /// <summary>
        /// Latest local record for the epub id; null before details load or when nothing is stored.
        /// </summary>
        private VersionInfo GetLocalEbookItem()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            return VersionInfo.getLatestVersion(GetEpubId());
        }

        /// <summary>
        /// Latest local record for the audio document id, discarded when its ContentType lacks the
        /// Audio flag.
        /// </summary>
        private VersionInfo GetLocalAudiobookItem()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            var audioItem = VersionInfo.getLatestVersion(_detailedItem.GetAudioDocumentId());
            if (audioItem == null || !audioItem.ContentType.HasFlag(ContentType.Audio))
            {
                return null;
            }

            return audioItem;
        }

        /// <summary>
        /// Latest local record for the selected option's id, which decides between Read and
        /// Download.
        /// </summary>
        private VersionInfo GetLocalSelectedItem()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            return VersionInfo.getLatestVersion(GetSelectedOptionDocumentId());
        }

        private VersionInfo GetSampleLocalItem()
        {
            if (_detailedItem == null)
            {
                return null;
            }

            return VersionInfo.getLatestVersion(_detailedItem.SampleId);
        }

        /// <summary>
        /// Refreshes the switches, action layouts and buttons. Work in progress takes precedence
        /// and returns early, checked in this order: a queued download of the main or linked item,
        /// then a queued sample, then a running sync (unless dontCheckSyncProgress) or a queued
        /// purchase, each with its own sync title. Otherwise free items for logged-in users and all
        /// other items follow separate branches, and the sample buttons are refreshed last.
        /// </summary>
        private void UpdateButtons(bool dontCheckSyncProgress = false)
        {
            if (!_initialized || _detailedItem == null)
            {
                return;
            }

            if (_detailedItem != null)
            {
                if (BookDownloadService.HasBookInQueue(_detailedItem.Id)
                    || (_linkedDetailedItem != null && BookDownloadService.HasBookInQueue(_linkedDetailedItem.Id)))
                {
                    ShowSyncProgressLayout();
                    SyncProgressTitle.Text = StringResources.DownloadingBook;
                    return;
                }

                if (BookDownloadService.HasSampleInQueue(_detailedItem.Id))
                {
                    ShowSyncProgressLayout();
                    SyncProgressTitle.Text = StringResources.DownloadingSample;
                    return;
                }
            }
            
            if ((!dontCheckSyncProgress && SyncManager.Instance.IsInProgress)
                || BookTransactionService.HasItemInBuyQueue(_detailedItem.Id)
                || (_linkedDetailedItem != null
                    && BookTransactionService.HasItemInBuyQueue(_linkedDetailedItem.Id)))
            {
                ShowSyncProgressLayout();
                SyncProgressTitle.Text = StringResources.CheckingBuyStatus;
                return;
            }

            var unlimitedState = Config.Instance.GetCurrentUnlimitedState().State;
            // forFree means the item has an unlimited sale, the user cannot yet purchase
            // unlimited, the state is not NotPurchased, and the subscription switch is selected.
            // When no retail switch is selected, exactly one trial button shows: the plain one
            // without the Play service, or when logged into Ralmetra but not Play, and the period
            // one otherwise. InfoBeforeContract appears with the plain one only when IsTalvoZo is
            // true.
            var forFree = _detailedItem.IsUnlimitedSaleAvailable()
                          && !Config.Instance.CanPurchaseUnlimited
                          && unlimitedState != Core.Comm.Packets.Responses.Unlimited.UnlimitedState.NotPurchased
                          && SwitchAbonamentButton.Selected;
            var isLoggedInRalmetraButNotPlay = Config.Instance.IsLoggedInRalmetra && !Config.Instance.IsLoggedInPlay;
            var readForFreeVisible = forFree
                                      && (!RalmetraApplication.IsPlayServiceAvailable
                                          || isLoggedInRalmetraButNotPlay)
                                      && !IsRetail;
            ReadForFreeButton.SetVisibility(() => readForFreeVisible);
            InfoBeforeContract.SetVisibility(() => readForFreeVisible && IsTalvoZo);
            ReadForFree30Button.SetVisibility(
                () => forFree
                && RalmetraApplication.IsPlayServiceAvailable
                && !isLoggedInRalmetraButNotPlay);
            MoleClubSpecialOffer.Visibility = ViewStates.Gone;
            // Handles free items for a logged-in user. A synchrobook shows only the retail ebook
            // switch. Any other item hides the switches, and an epub also gets the retail ebook
            // switch selected. Actions: Download without a local record, Read or Download for a
            // local epub depending on stored content, and Read for any other local record.
            if (_detailedItem.IsFreeOfCharge && Config.Instance.IsLoggedInRalmetra)
            {
                SwitchLayout.Show();
                if (_detailedItem.IsSynchrobook())
                {
                    SwitchAbonamentButton.Hide();
                    SwitchRetailAudioButton.Hide();
                    SwitchRetailEbookButton.Show();
                }
                else
                {
                    if (_detailedItem.IsEpub())
                    {
                        SwitchRetailEbookButton.Selected = true;
                    }

                    SwitchLayout.Hide();
                }

                var item = GetLocalSelectedItem();
                if (item == null)
                {
                    ShowActionsLayout(ActionsLayouts.Own);
                    ShowOwnerButton(OwnerButtons.Download);
                }
                else
                {
                    ShowActionsLayout(ActionsLayouts.Own);
                    if (item.IsEpub)
                    {
                        if (item.HasDownloadedContent())
                        {
                            ShowOwnerButton(OwnerButtons.Read);
                        }
                        else
                        {
                            ShowOwnerButton(OwnerButtons.Download);
                        }
                    }
                    else
                    {
                        ShowActionsLayout(ActionsLayouts.Own);
                        ShowOwnerButton(OwnerButtons.Read);
                    }
                }
                
                ShowAvailableFreeOfChargeFormats();
            }
            else
            {
                // Paid path with no local record. With the subscription option, users with
                // unlimited purchase rights see Download if their plan covers the item and no
                // actions if it does not; users without those rights see the buy layout without
                // Buy. A retail option shows Download when already bought, otherwise Buy.
                SwitchLayout.Show();
                var item = GetLocalSelectedItem();
                var selectedDocument = GetSelectedDocument();
                var canAccessInCurrentSubscription = CanUserAccessItemInCurrentSubscription(selectedDocument);
                UpdateBuyOptionsView();

                if (item == null)
                {
                    if (SwitchAbonamentButton.Selected)
                    {
                        if (Config.Instance.CanPurchaseUnlimited)
                        {
                            if (!canAccessInCurrentSubscription)
                            {
                                ShowActionsLayout(ActionsLayouts.None);
                            }
                            else
                            {
                                ShowActionsLayout(ActionsLayouts.Own);
                                ShowOwnerButton(OwnerButtons.Download);
                            }
                        }
                        else
                        {
                            ShowActionsLayout(ActionsLayouts.Buy);
                            BuyButton.Hide();
                        }
                    }
                    else if (selectedDocument != null && selectedDocument.IsAlreadyBought)
                    {
                        ShowActionsLayout(ActionsLayouts.Own);
                        ShowOwnerButton(OwnerButtons.Download);
                    }
                    else
                    {
                        ShowActionsLayout(ActionsLayouts.Buy);
                        BuyButton.Show();
                    }
                }
                else
                {
                    // With a local record, the owner button is first chosen by format and stored
                    // content, then the layout may be replaced. The subscription option hides all
                    // actions when the plan cannot access the item, or shows the buy layout
                    // without Buy when the user cannot download unlimited. A retail option on a
                    // record that IsUnlimited shows Buy, and other records keep the owner layout.
                    // The owner button chosen first persists when the layout changes.
                    if (item.IsEpub)
                    {
                        ShowActionsLayout(ActionsLayouts.Own);
                        if (item.HasDownloadedContent())
                        {
                            ShowOwnerButton(OwnerButtons.Read);
                        }
                        else
                        {
                            ShowOwnerButton(OwnerButtons.Download);
                        }
                    }
                    else
                    {
                        ShowActionsLayout(ActionsLayouts.Own);
                        ShowOwnerButton(OwnerButtons.Read);
                    }

                    if (SwitchAbonamentButton.Selected)
                    {
                        if (Config.Instance.CanDownloadUnlimited)
                        {
                            if (!canAccessInCurrentSubscription)
                            {
                                ShowActionsLayout(ActionsLayouts.None);
                            }
                            else
                            {
                                ShowActionsLayout(ActionsLayouts.Own);
                            }
                        }
                        else
                        {
                            ShowActionsLayout(ActionsLayouts.Buy);
                            BuyButton.Hide();
                        }
                    }
                    else if (item.IsUnlimited)
                    {
                        ShowActionsLayout(ActionsLayouts.Buy);
                        BuyButton.Show();
                    }
                    else
                    {
                        ShowActionsLayout(ActionsLayouts.Own);
                    }
                }

                UpdateUnavailableInSubscriptionText();
                UpdateAvailableFormats();
            }

            ShowFragmentButtons();
        }

        /// <summary>
        /// Synchrobooks use the normal format rows. Other free items show the ebook row only when
        /// the main or linked item is an epub, and always hide the audio row.
        /// </summary>
        private void ShowAvailableFreeOfChargeFormats()
        {
            if (_detailedItem.IsSynchrobook())
            {
                UpdateAvailableFormats();
            }
            else
            {
                EbookFormatLayoutContainer.SetVisibility(() => (_detailedItem != null && _detailedItem.IsEpub()) || (_linkedDetailedItem != null && _linkedDetailedItem.IsEpub()));
                AudioFormatLayoutContainer.Hide();
            }
        }

        /// <summary>
        /// Decides whether the current plan covers the item. It requires unlimited purchase rights
        /// and an unlimited item. Epubs are covered unless the plan IsLibrary and the item is not
        /// IsLibraryUnlimited. Audio needs CanAccessSingleAudiobook, or CanAccessAudio for a
        /// synchrobook. Example: an audio synchrobook with only CanAccessAudio returns true, and a
        /// plain audiobook with only CanAccessAudio returns false.
        /// </summary>
        private bool CanUserAccessItemInCurrentSubscription(DetailedItemNewResponse item)
        {
            if (!Config.Instance.CanPurchaseUnlimited)
            {
                return false;
            }

            if (!item.IsUnlimited)
            {
                return false;
            }

            var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
            if (item.IsEpub() && !item.IsLibraryUnlimited && unlimitedInfo.IsLibrary)
            {
                return false;
            }

            if (item.IsEpub())
            {
                return true;
            }

            if (item.IsAudio() && unlimitedInfo.CanAccessSingleAudiobook)
            {
                return true;
            }

            if (item.IsAudio() && item.IsSynchrobook() && unlimitedInfo.CanAccessAudio)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The subscription switch is shown for unlimited items whose format includes PdfEpub. The
        /// retail ebook switch is shown when the epub (the main item, or the linked one for an
        /// audio page) is in retail sale. The retail audio switch is hidden here regardless of
        /// selection.
        /// </summary>
        private void UpdateBuyOptionsView()
        {
            SwitchAbonamentButton.SetVisibility(() => _detailedItem.Format.HasFlag(FileFormat.PdfEpub) && _detailedItem.IsUnlimited);
            SwitchRetailEbookButton.SetVisibility(() =>
            {
                if (_detailedItem.IsEpub())
                {
                    return _detailedItem.IsEbookInRetailSale();
                }

                if (_detailedItem.IsAudio() 
                    && _detailedItem.LinkedEbookId != null 
                    && _linkedDetailedItem != null
                    && _linkedDetailedItem.IsEpub())
                {
                    return _linkedDetailedItem.IsEbookInRetailSale();
                }

                return _detailedItem.IsEbookInRetailSale();
            });
            SwitchRetailAudioButton.Hide();
        }

        /// <summary>
        /// Sets the ebook row and audio info for the selected switch; with the subscription option
        /// the ebook row is shown only for an unlimited epub.
        /// </summary>
        private void UpdateAvailableFormats()
        {
            if (_detailedItem == null)
            {
                return;
            }

            if (SwitchAbonamentButton.Selected)
            {
                ShowAvailableFormatsInAbonament();
            }
            else if (SwitchRetailEbookButton.Selected)
            {
                EbookFormatLayoutContainer.Show();
                SetupAudiobookFormatInfo();
            }
            else if (SwitchRetailAudioButton.Selected)
            {
                EbookFormatLayoutContainer.Hide();
                SetupAudiobookFormatInfo();
            }
        }

        /// <summary>
        /// Only RetailAudio shows the audio info block; the other options hide it.
        /// </summary>
        private void SetupAudiobookFormatInfo()
        {
            switch (GetSelectedBuyOption())
            {
                case BuyOptions.RetailEpub:
                    AudioFormatLayoutContainer.Hide();
                    break;
                case BuyOptions.RetailAudio:
                    ShowAudiobookInfo(BuyOptions.RetailAudio);
                    break;
                case BuyOptions.Subscription:
                    AudioFormatLayoutContainer.Hide();
                    break;
            }
        }

        private void ShowTtsInfo()
        {
            AudiobookTitle.Text = StringResources.ListenToTTS;
            AudioLectorLayout.Hide();
            AudioFragmentToggleLayout.Hide();
            AudioFragmentLector.Text = string.Empty;
            AudioTypeImageView.SetImageResource(Resource.Drawable.details_header_music_not_supported);
            AudioTimeLayout.Hide();
            AudioFragmentToggleButton.Hide();
            AudioTime.Text = string.Empty;
            AudiobookInSubscriptionWithoutLimit.Show();
            AudioFormatLayoutContainer.Show();
        }

        private bool CanShowTtsFormatInfoInUnlimitedSubscription(DetailedItemNewResponse item)
        {
            if (Config.Instance.CanDownloadUnlimited)
            {
                var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
                if (item.IsEpub() && (unlimitedInfo.CanAccessAudio || unlimitedInfo.CanAccessSingleAudiobook))
                {
                    return true;
                }
            }

            if (item.IsEpub() && Config.Instance.CanAudioOptionsBeShown())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the audio block. The lector row and sample toggle appear only when a lector is
        /// known, and the duration row only when a duration exists. The toggle button needs a
        /// sample URL, and the subscription label appears only for the Subscription option.
        /// </summary>
        private void ShowAudiobookInfo(BuyOptions selectedBuyOption)
        {
            if (selectedBuyOption == BuyOptions.RetailEpub)
            {
                return;
            }

            var hasLector = _detailedItem.HasLector();
            AudiobookTitle.Text = StringResources.Audiobook;
            AudioLectorLayout.SetVisibility(() => hasLector);
            AudioFragmentToggleLayout.SetVisibility(() => hasLector);
            AudioFragmentLector.Text = _detailedItem.GetAudioLectorName() ?? string.Empty;
            AudioTypeImageView.SetImageResource(Resource.Drawable.details_header_music);
            AudioTimeLayout.SetVisibility(() => _detailedItem.HasAudioDuration());
            var audioSampleUrl = _detailedItem.GetAudioSampleUrl();
            AudioFragmentToggleButton.SetVisibility(() => !string.IsNullOrEmpty(audioSampleUrl));
            AudioTime.Text = _detailedItem.GetAudioLengthDescription();
            AudiobookInSubscriptionWithoutLimit.SetVisibility(() => selectedBuyOption == BuyOptions.Subscription);
            AudioFormatLayoutContainer.Show();
        }

        private bool CanShowAudioFormatInfoInUnlimitedSubscription(DetailedItemNewResponse item)
        {
            if (Config.Instance.CanAudioOptionsBeShown())
            {
                var unlimitedInfo = Config.Instance.GetCurrentUnlimitedState();
                if (item.IsAudio() && unlimitedInfo.CanAccessSingleAudiobook && item.IsAudiobookInUnlimitedSale())
                {
                    return true;
                }

                if (item.IsAudio() && item.IsSynchrobook() && unlimitedInfo.CanAccessAudio && item.IsAudiobookInUnlimitedSale())
                {
                    return true;
                }

                if (item.IsAudio() && item.IsAudiobookInUnlimitedSale())
                {
                    return true;
                }
            }
            else if (item.IsAudio() && item.IsAudiobookInUnlimitedSale())
            {
                return true;
            }

            return false;
        }

        private void ShowAvailableFormatsInAbonament()
        {
            EbookFormatLayoutContainer.SetVisibility(() => _detailedItem.IsEpub() && _detailedItem.IsUnlimited);
            SetupAudiobookFormatInfo();
        }

        /// <summary>
        /// Stops the audio sample if it is playing; called before leaving the page or opening
        /// content or settings.
        /// </summary>
        private void PauseAudioFragmentPlayback()
        {
            if (_fragmentPlaybackService.IsPlaying())
            {
                _fragmentPlaybackService.Pause();
                _fragmentPlaybackService.StopAndClear();
            }
        }

        /// <summary>
        /// Loads details on a background task. The token source is kept in a local so that a stale
        /// task checks its own source, not a newer one. A linked item is fetched from
        /// LinkedAudioId, else LinkedEbookId, and success requires it too. Exceptions are swallowed
        /// and count as failure, which shows a toast and finishes the activity. The token passed to
        /// StartNew only stops a task that has not started; the later IsCancellationRequested check
        /// drops results after OnDestroy or a newer load.
        /// </summary>
        private void LoadDetails(long id)
        {
            _loadDetailsCancellationTokenSrc?.Cancel();
            var tokenSrc = _loadDetailsCancellationTokenSrc = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                var itemRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
                DetailedItemNewResponse item = null;
                DetailedItemNewResponse linkedItem = null;
                var success = false;
                try
                {
                    item = itemRetriever.GetDetails(id, null, true, false, Context.Resources.GetDimensionPixelSize(Resource.Dimension.ProductPageCoverWidth));
                    if (item != null)
                    {
                        var linkedId = item.LinkedAudioId ?? item.LinkedEbookId;
                        if (linkedId != null)
                        {
                            linkedItem = itemRetriever.GetDetails(linkedId.Value, null, true, false, Context.Resources.GetDimensionPixelSize(Resource.Dimension.ProductPageCoverWidth));
                            if (linkedItem != null)
                            {
                                success = true;
                            }
                        }
                        else
                        {
                            success = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (tokenSrc.IsCancellationRequested)
                {
                    return;
                }

                if (success)
                {
                    // The fields are written on the worker thread before the UI callback reads
                    // them.
                    _detailedItem = item;
                    _audioUrl = _detailedItem.GetAudioSampleUrl();
                    _linkedDetailedItem = linkedItem;
                    RunOnUiThread(() => { ShowDetails(); });
                }
                else
                {
                    DialogService.ShowToast(StringResources.ErrorDuringDownloadingBookDetails);
                    Finish();
                }

            }, tokenSrc.Token);
        }

        /// <summary>
        /// Receives the download start and finish broadcasts registered in OnCreate. Activity comes
        /// from ActivityBroadcastReceiver and is checked for null before use.
        /// </summary>
        private class BookUpdateReceiver : ActivityBroadcastReceiver<ProductPageActivity>
        {
            public BookUpdateReceiver(ProductPageActivity activity)
                : base(activity)
            {
            }

            /// <summary>
            /// Acts only on broadcasts for the page id or its LinkedAudioId, refreshing buttons and
            /// showing a toast. For a finished download: success with preparing gives the
            /// ready-in-minutes text; success for a sample or a book gives the matching done text;
            /// failure uses the error extra, or a default chosen by is_sample. Example: a failed
            /// sample download with no error extra shows ErrorDuringDownloadingSampleContent.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                var catalogueIdExtra = intent.GetLongExtra("catalogue_id", -1);
                var sample = intent.GetBooleanExtra("is_sample", false);
                if (Activity != null && Activity._detailedItem != null)
                {
                    if (Activity._detailedItem.Id == catalogueIdExtra
                        || Activity._detailedItem.LinkedAudioId == catalogueIdExtra)
                    {
                        Activity.UpdateButtons();
                        switch (intent.Action)
                        {
                            case "book_download_started":
                                var text = sample ? StringResources.SampleDownloadStarted : StringResources.BookDownloadStarted;
                                DialogService.ShowToast(text);
                                break;
                            case "book_download_finished":
                                var downloadSuccess = intent.GetBooleanExtra("succeed", false);
                                var preparing = intent.GetBooleanExtra("preparing", false);
                                var errorMessage = intent.GetStringExtra("error");
                                var message = downloadSuccess
                                    ? preparing
                                        ? StringResources.BookWillBeReadyInMinutes
                                        : sample
                                            ? StringResources.SampleDownloaded
                                            : StringResources.BookDownloaded
                                    : errorMessage;

                                if (!downloadSuccess && string.IsNullOrEmpty(message))
                                {
                                    message = sample ? StringResources.ErrorDuringDownloadingSampleContent :
                                        StringResources.ErrorDuringDownloadingBookContent;
                                }

                                // No toast is shown for the being-prepared message when the
                                // broadcast concerns this audio item's audio document.
                                if (Activity._detailedItem.IsAudio()
                                    && Activity._detailedItem.GetAudioDocumentId() == catalogueIdExtra
                                    && message == StringResources.protocol_item_was_purchased_succesfully_and_your_file_is_being_prepared)
                                {
                                    return;
                                }
                                DialogService.ShowToast(message);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives the purchase and metadata broadcasts registered in OnCreate; TryExecute and
        /// Activity come from ActivityBroadcastReceiver.
        /// </summary>
        private class BookTransactionReceiver : ActivityBroadcastReceiver<ProductPageActivity>
        {
            public BookTransactionReceiver(ProductPageActivity activity)
                : base(activity)
            {
            }

            /// <summary>
            /// Silent login requests are ignored. A failed metadata download shows an error dialog
            /// only when the page is not paused and BookIdExtra holds this page's id. A buy result
            /// hides the progress dialog in every case; then, when not silent and not paused, it
            /// shows the error or a bought message. The metadata and buy branches end by refreshing
            /// the buttons.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                var isSilentExtra = intent.GetBooleanExtra("is_silent", false);
                switch (intent.Action)
                {
                    case "book_transaction_login_request":
                        if (isSilentExtra)
                        {
                            break;
                        }

                        TryExecute(activity => { activity.BuyHandlerOnUserLoginRequested(); });
                        break;
                    case "book_metadata_download_started":
                        TryExecute(activity => { Activity.UpdateButtons(); });
                        break;
                    case "book_metadata_download_completed":
                        var downloadSucceed = intent.GetBooleanExtra("succeed", false);
                        var downloadError = intent.GetStringExtra("error");
                        var downloadCatalogueId = intent.GetLongExtra(ProductPageActivity.BookIdExtra, -1);
                        if (Activity != null && !Activity.IsPaused && !downloadSucceed && Activity._detailedItem != null && downloadCatalogueId == Activity._detailedItem.Id)
                        {
                            DialogService.ShowMessageDialog(downloadError, StringResources.Ok).Subscribe();
                        }

                        TryExecute(activity => { activity.UpdateButtons(); });
                        break;
                    case "book_transaction_buy_completed":
                        DialogService.HideProgressDialog();
                        if (!isSilentExtra)
                        {
                            var succeed = intent.GetBooleanExtra("succeed", false);
                            var preparing = intent.GetBooleanExtra("preparing", false);
                            var error = intent.GetStringExtra("error");
                            var title = intent.GetStringExtra("title");
                            if (Activity != null && !Activity.IsPaused)
                            {
                                if (!succeed)
                                {
                                    DialogService.ShowMessageDialog(error, StringResources.Ok).Subscribe();
                                }
                                else
                                {
                                    var successText = string.Format(StringResources.BookBoughtFmt, title);
                                    if (preparing)
                                    {
                                        DialogService.ShowMessageDialog(StringResources.BookWillBeReadyInMinutes,
                                            StringResources.Ok, null, successText).Subscribe();
                                    }
                                    else
                                    {
                                        // The synchrobook-merged text is chosen only when the user
                                        // cannot purchase unlimited and
                                        // ShouldShowSynchrobookCreatedMessage returns true. The
                                        // flag stays false if TryExecute does not run its
                                        // callback.
                                        var showExtendedMessage = false;
                                        TryExecute(activity =>
                                        {
                                            if (!Config.Instance.CanPurchaseUnlimited)
                                            {
                                                var synchrobookCreated = Activity.ShouldShowSynchrobookCreatedMessage();
                                                showExtendedMessage = synchrobookCreated;
                                            }
                                        });
                                        var descriptionText = StringResources.BookIsReadyToDownload;
                                        if (showExtendedMessage)
                                        {
                                            descriptionText = StringResources.ItemBought_SynchrobookMegred;
                                        }
                                        DialogService.ShowMessageDialog(descriptionText,
                                            StringResources.Ok, null, successText).Subscribe();
                                    }
                                }
                            }
                        }

                        TryExecute(activity => { activity.UpdateButtons(); });
                        break;
                }
            }
        }
    }
}
