/*
 * Runs book purchases and metadata downloads as a started service, driven by the static Buy and
 * DownloadMetadata helpers, which pack a TransactionItem into intent extras as JSON. Each start is
 * handled on a background task that holds a shared work lock, so starts run one at a time. The
 * task blocks on a reset event until a buy or download handler callback sets it. Results go out as
 * broadcasts carrying the document id, and a static set of in-flight ids lets callers ask whether
 * a document is being processed. A start counter decides when the last task leaves foreground and
 * stops the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using Newtonsoft.Json;

namespace Ralmetra.Services
{
	[Service(Name = "ralmetra.services.BookTransactionService")]
	public class BookTransactionService : global::Android.App.Service
	{
		public const string BuyAction = "book_transaction_buy";
		public const string DownloadMetadataAction = "book_download_metadata";
		public const string LoginRequestAction = "book_transaction_login_request";
		public const string BuyCompletedAction = "book_transaction_buy_completed";
		public const string MetadataDownloadStartedAction = "book_metadata_download_started";
		public const string MetadataDownloadCompletedAction = "book_metadata_download_completed";
		private const string DetailsExtra = "details";
		private const string DetailsTypeExtra = "details_type";
		private const string PointsExtra = "points";
		private const string ChargeFromUnlimitedPaymentMethodExtra = "charge_from_unlimited_payment_method";
		private const string ForceStandardPurchaseExtra = "force_standard_purchase";
		public const string IsSilentExtra = "is_silent";
		public const string SucceedExtra = "succeed";
		public const string ErrorExtra = "error";
		public const string PreparingExtra = "preparing";
		public const string TitleExtra = "title";
		public const string IdExtra = "id";

		private static string Tag => typeof(BookTransactionService).ToString();

		private static ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

		private static ILocalize Localize => IoCContainer.Instance.Resolve<ILocalize>();

		private static INotificationHelper NotificationHelper => IoCContainer.Instance.Resolve<INotificationHelper>();

		private static global::Ralmetra.Android.AudioPlayer.INotificationIdProvider NotificationIdProvider => IoCContainer.Instance.Resolve<global::Ralmetra.Android.AudioPlayer.INotificationIdProvider>();

		private static int NotificationId => NotificationIdProvider.BookTransactionNotification;

		/// <summary>
		/// Reset before each transaction and set by the login request or buy completion handler,
		/// so a buy wait blocks until one of them runs.
		/// </summary>
		private readonly ManualResetEvent _buyCompletedEvent = new ManualResetEvent(true);
		/// <summary>
		/// Starts unset and is set only by DownloadHandlerOnDownloadCompleted; both the metadata
		/// action and the download after a successful buy wait on it.
		/// </summary>
		private readonly ManualResetEvent _metadataDownloadedEvent = new ManualResetEvent(false);

		/// <summary>
		/// Static, so it is shared across instances, and guarded by locking on the set itself. It
		/// holds the document ids being handled, for HasItemInBuyQueue.
		/// </summary>
		private static HashSet<long> _queue = new HashSet<long>();

		/// <summary>
		/// Instance state for the start being processed; starts run one at a time, so handlers
		/// report this item.
		/// </summary>
		private TransactionItem _detailedItem;

		/// <summary>
		/// Held for a whole background task, blocking waits included, so only one start's work runs
		/// at a time.
		/// </summary>
		private readonly object _workLock = new object();

		private readonly object _startLock = new object();

		/// <summary>
		/// Rises in OnStartCommand and falls in each task's finally; only the task that brings it
		/// to zero stops the service.
		/// </summary>
		private int _pendingStarts;

		/// <summary>
		/// Passed to StopSelf, which Android ignores if a newer start has arrived since.
		/// </summary>
		private int _lastStartId;

		private bool _isSilent;

		public BookTransactionService()
		{
		}

		public BookTransactionService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		/// <summary>
		/// Counting before the task is queued keeps a quickly finishing task from seeing zero while
		/// this start is pending. RedeliverIntent makes Android resend the intent if the process
		/// dies before StopSelf.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (_startLock)
			{
				_lastStartId = startId;
				_pendingStarts++;
			}
			HandleIntent(intent);
			return StartCommandResult.RedeliverIntent;
		}

		/// <summary>
		/// Ids are added for metadata starts too, so this is also true while a document's metadata
		/// is being fetched.
		/// </summary>
		public static bool HasItemInBuyQueue(long id)
		{
			lock (_queue)
			{
				return _queue.Contains(id);
			}
		}

		/// <summary>
		/// Only queues the work; StartService returns before the purchase runs, so the closing log
		/// line does not mean the buy has finished.
		/// </summary>
		public static void Buy(Context context, TransactionItem requestedItem, int points, bool chargeFromUnlimitedPaymentMethod, bool forceStandardPurchase, bool isSilent = false)
		{
			LogService.LogEvent(Tag, $"Buy started points={points} chargeFromUnlimitedPaymentMethod={chargeFromUnlimitedPaymentMethod} forceStandardPurchase={forceStandardPurchase} isSilent={isSilent}");


			var serializedData = JsonConvert.SerializeObject(requestedItem);

			Intent intent = new Intent(context, typeof(BookTransactionService));
			intent.SetAction(BuyAction);
			intent.PutExtra(PointsExtra, points);
			intent.PutExtra(ChargeFromUnlimitedPaymentMethodExtra, chargeFromUnlimitedPaymentMethod);
			intent.PutExtra(DetailsExtra, serializedData);
			intent.PutExtra(DetailsTypeExtra, requestedItem.GetType().AssemblyQualifiedName);
			intent.PutExtra(ForceStandardPurchaseExtra, forceStandardPurchase);
			intent.PutExtra(IsSilentExtra, isSilent);

			context.StartService(intent);

			LogService.LogEvent(Tag, "Buy finished");
		}

		public static void DownloadMetadata(Context context, TransactionItem item)
		{
			LogService.LogEvent(Tag, "DownloadMetadata started");

			var serializedData = JsonConvert.SerializeObject(item);

			Intent intent = new Intent(context, typeof(BookTransactionService));
			intent.SetAction(DownloadMetadataAction);
			intent.PutExtra(DetailsExtra, serializedData);
			intent.PutExtra(DetailsTypeExtra, item.GetType().AssemblyQualifiedName);

			context.StartService(intent);

			LogService.LogEvent(Tag, "DownloadMetadata finished");
		}

		protected void HandleIntent(Intent intent)
		{
			// Moved off the calling thread so OnStartCommand returns at once while this task may
			// block.
			Task.Factory.StartNew(() =>
			{
				Monitor.Enter(_workLock);
				try
				{
					var serializedData = intent.GetStringExtra(DetailsExtra);
					var detailsType = Type.GetType(intent.GetStringExtra(DetailsTypeExtra));
					// Read back as TransactionItem, so only Title, DocumentId and Version are
					// restored.
					_detailedItem = JsonConvert.DeserializeObject<TransactionItem>(serializedData);
					LogService.LogEvent(Tag, $"HandleIntent action={intent.Action} id={_detailedItem.DocumentId}");

					// Added before any work; the finally removes it whatever the outcome.
					AddItemToQueue();

					var builder = NotificationHelper.CreateGeneralNotificationBuilder();
					builder.SetContentTitle(StringResources.NotificationTitleTransactionInProgress);
					builder.SetProgress(0, 0, true);
					builder.SetAutoCancel(false);

					if (!DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso)
						builder.SetPriority((int)NotificationPriority.Min);
					
					var notification = builder.Build();

					// Every start posts the same notification id, so concurrent starts share one
					// foreground notification.
					StartForeground(NotificationId, notification);

					if (intent.Action == BuyAction)
					{
						int points = intent.GetIntExtra(PointsExtra, 0);
						bool chargeFromUnlimitedPaymentMethod = intent.GetBooleanExtra(ChargeFromUnlimitedPaymentMethodExtra, false);
						bool forceStandardPurchase = intent.GetBooleanExtra(ForceStandardPurchaseExtra, false);
						_isSilent = intent.GetBooleanExtra(IsSilentExtra, false);
						var buyHandler = new BuyHandler(new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost));
						buyHandler.OnBuyCompleted += BuyHandlerOnBuyCompleted;
						buyHandler.OnUserLoginRequested += BuyHandlerOnUserLoginRequested;
						LogService.LogEvent(Tag, $"HandleIntent before transaction start");
						// Reset comes before StartTransaction: if a handler fires during that
						// call, resetting afterwards would clear its signal and leave WaitOne
						// blocked.
						_buyCompletedEvent.Reset();
						buyHandler.StartTransaction(_detailedItem.DocumentId, points, chargeFromUnlimitedPaymentMethod, forceStandardPurchase);

						LogService.LogEvent(Tag, $"HandleIntent transaction started, waiting for completion");

						// No timeout: waits until the login request or buy completion handler sets
						// the event.
						_buyCompletedEvent.WaitOne();

						LogService.LogEvent(Tag, $"HandleIntent transaction completed");
					}
					else if (intent.Action == DownloadMetadataAction)
					{
						var startedIntent = new Intent(MetadataDownloadStartedAction);
						startedIntent.PutExtra(IdExtra, _detailedItem.DocumentId);
						SendBroadcast(startedIntent);

						var downloadHandler = new DownloadHandler();
						downloadHandler.OnDownloadCompleted += DownloadHandlerOnDownloadCompleted;
						_metadataDownloadedEvent.Reset();
						downloadHandler.Start(_detailedItem.DocumentId, _detailedItem.Version);

						LogService.LogEvent(Tag, $"HandleIntent download metadata started");

						_metadataDownloadedEvent.WaitOne();

						LogService.LogEvent(Tag, $"HandleIntent download metadata completed");
					}

				}
				finally
				{
					// Runs even on failure so the id never stays in the queue and the service
					// stops once no start is pending.
					RemoveItemFromQueue();
					lock (_startLock)
					{
						// An action matching neither branch still ends here, so its start is
						// counted down too.
						if (--_pendingStarts == 0)
						{
							StopForeground(true);
							StopSelf(_lastStartId);
						}
					}
					Monitor.Exit(_workLock);
				}
			});
		}

		/// <summary>
		/// The set keeps one entry per id, so if two starts carry the same document, the first to
		/// finish removes it.
		/// </summary>
		private void AddItemToQueue()
		{
			LogService.LogEvent(Tag, $"AddItemToQueue started documentId={_detailedItem?.DocumentId}");
			lock (_queue)
			{
				if (_detailedItem != null)
				{
					_queue.Add(_detailedItem.DocumentId);
				}
			}
			LogService.LogEvent(Tag, $"AddItemToQueue finished documentId={_detailedItem?.DocumentId}");
		}

		private void RemoveItemFromQueue()
		{
			LogService.LogEvent(Tag, $"RemoveItemFromQueue started documentId={_detailedItem?.DocumentId}");
			lock (_queue)
			{
				if (_detailedItem != null)
				{
					_queue.Remove(_detailedItem.DocumentId);
				}
			}
			LogService.LogEvent(Tag, $"RemoveItemFromQueue finished documentId={_detailedItem?.DocumentId}");
		}

		/// <summary>
		/// Ends the transaction without a buy. The id is removed early and the event set so the
		/// waiting task can finish; the removal in the finally then finds nothing.
		/// </summary>
		private void BuyHandlerOnUserLoginRequested()
		{
			var intent = new Intent(LoginRequestAction);
			SendBroadcast(intent);
			RemoveItemFromQueue();
			_buyCompletedEvent.Set();
		}

		/// <summary>
		/// With no error and status OK, it first downloads metadata, waiting for it here, then
		/// marks success; with no error and another status or no response, no succeed extra is
		/// added. Protocol code 295 is reported as succeed plus preparing and triggers a document
		/// update whose failures are ignored.
		/// </summary>
		private void BuyHandlerOnBuyCompleted(Exception e, BuyStatusNewResponse response)
		{
			var intent = new Intent(BuyCompletedAction);
			intent.PutExtra(IsSilentExtra, _isSilent);
			intent.PutExtra(IdExtra, _detailedItem.DocumentId);
			intent.PutExtra(TitleExtra, _detailedItem.Title);

			if (e == null && response != null && response.Status == BuyStatus.OK)
			{
				var downloadHandler = new DownloadHandler();
				downloadHandler.OnDownloadCompleted += DownloadHandlerOnDownloadCompleted;
				_metadataDownloadedEvent.Reset();
				downloadHandler.Start(_detailedItem.DocumentId, _detailedItem.Version);
				_metadataDownloadedEvent.WaitOne();
				intent.PutExtra(SucceedExtra, true);
			}

			if (e != null)
			{
				var protocolExc = e as ProtocolException;
				if (protocolExc != null)
				{
					if (protocolExc.ErrorCode == 295)
					{
						intent.PutExtra(PreparingExtra, true);
						intent.PutExtra(SucceedExtra, true);
						try
						{
							SyncManager.Instance.updateDocuments();
						}
						catch (Exception)
						{
							// ignore
						}
					}
					else if (protocolExc.ErrorCode == 133)
					{
						// Code 133 adds the change-password tip and overrides is-silent to false,
						// so this error is not silent even for a silent buy.
						var errorMessage = $"{Localize.GetExceptionMessage(protocolExc)} {StringResources.ChangePasswordTip}";

						intent.PutExtra(IsSilentExtra, false);
						intent.PutExtra(ErrorExtra, errorMessage);
						intent.PutExtra(SucceedExtra, false);
					}
					else
					{
						var errorMessage = Localize.GetProtocolExceptionMessage(protocolExc.Message);

						intent.PutExtra(ErrorExtra, errorMessage);
						intent.PutExtra(SucceedExtra, false);
					}
				}
				else
				{
					var errorMessage = Localize.GetExceptionMessage(e);

					intent.PutExtra(ErrorExtra, errorMessage);
					intent.PutExtra(SucceedExtra, false);
				}
			}

			// Broadcast before the event is set, so the waiting task cannot finish ahead of it.
			SendBroadcast(intent);
			RemoveItemFromQueue();
			_buyCompletedEvent.Set();
		}

		/// <summary>
		/// Serves both the metadata action and the post-buy download; success is reported as
		/// downloadError being null.
		/// </summary>
		private void DownloadHandlerOnDownloadCompleted(Exception downloadError, bool isSample, long id)
		{
			// Taken before the wait is released, as the next start then replaces it.
			var item = _detailedItem;
			_metadataDownloadedEvent.Set();

			var error = Localize.GetExceptionMessage(downloadError);

			var intent = new Intent(MetadataDownloadCompletedAction);
			intent.PutExtra(SucceedExtra, downloadError == null);
			intent.PutExtra(ErrorExtra, error);
			intent.PutExtra(IdExtra, item.DocumentId);

			SendBroadcast(intent);
		}

		public class TransactionItem
		{
			public string Title { get; set; }

			public long DocumentId { get; set; }

			public long Version { get; set; }
		}
	}
}
