/*
 * Buys catalogue items and checks account balances for the configured user. Most public entry
 * points fill a BuyRequest or BalanceRequest with credentials from Config.Instance and hand it to
 * LaunchBuyThread or LaunchBalanceCheckThread, which send it on a new thread through
 * CatalogueConnectionFactory and report back through the events. Balance replies feed
 * SyncManager's unlimited state and the shared Config.Instance.AccountData, which is changed and
 * announced only when a value differs. Events from launched threads are raised on those worker
 * threads.
 */
using System;
using System.Threading;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class BuyHandler : IDisposable
	{
		/// <summary>
		/// Passed as the timeout argument to SendNew for buy requests only; balance requests use
		/// SendNew's default.
		/// </summary>
		protected const int BUY_TIMEOUT = 40000;
		
		/// <summary>
		/// Used only to drop an item's buffered details after a buy whose request carried a future
		/// version.
		/// </summary>
		protected readonly ItemDetailsRetriever itemCache;
		
		/// <summary>
		/// First event argument is null if call was successful.
		/// </summary>
		public event Action<Exception, BuyStatusNewResponse> OnBuyCompleted;

		/// <summary>
		/// First event argument is null if call was successful.
		/// </summary>
		public event Action<Exception, AccountInfoNewResponse> OnCheckBalanceCompleted;

		/// <summary>
		/// Raised after stored account data changes, either from a differing balance reply or from
		/// a buy reply carrying account figures.
		/// </summary>
		public event Action OnAccountDataUpdated;

		/// <summary>
		/// Raised on LoginRequiredException; for buys it replaces OnBuyCompleted when it has a
		/// subscriber, and for balance checks no completion event is raised either way.
		/// </summary>
		public event Action OnUserLoginRequested;

		public BuyHandler(ItemDetailsRetriever retriever)
		{
			if (retriever == null)
				throw new ArgumentNullException("retriever");

			itemCache = retriever;
		}

		public void GetAccountInfo()
		{
			// Skips the request when the stored account data reports no refresh is due relative to
			// the last application run.
			if (!Config.Instance.AccountData.NeedsMoneyStatusRefresh(Config.LastApplicationRun))
			{
				return;
			}

			// The bool result is dropped, so success shows only if the data changed and
			// OnAccountDataUpdated fires.
			new Thread(() => UpdateAccountData()).Start();
		}

		/// <summary>
		/// Asks the catalogue for the account's balance and subscription state on the caller's
		/// thread and keeps them. Failures are only logged here and give false; no completion
		/// event is raised, so callers get no error notification from this path.
		/// </summary>
		public bool UpdateAccountData()
		{
			var req = new BalanceRequest(CatalogueConsts.CatalogueHost);
			// Unlike CheckAccountBalance, this request sends Id -1 and no DeviceId.
			req.Id = -1;
			req.Login = Config.Instance.UserName;
			req.Password = Config.Instance.Password;

			try
			{
				var resp = CatalogueConnectionFactory
					.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort)
					.SendNew<AccountInfoNewResponse>(req, CatalogueConnection.UseSsl);

				// The catch below also turns exceptions from ProcessUnlimitedUpdate and from
				// OnAccountDataUpdated handlers into a false result.
				SyncManager.Instance.ProcessUnlimitedUpdate(resp.UnlimitedDetails);
				FireAccountDataReceived(resp);
				return true;
			}
			catch
			{
				Log.Warning(this, "failed to get account info");
				return false;
			}
		}

		private void FireAccountDataReceived(AccountInfoNewResponse resp)
		{
			// The separator comes from the balance text: "12,50" gives ',' while "12.50" or "12"
			// gives '.'.
			char sep = resp.CurrentBalance.Contains(",") ? ',' : '.';

			if (!UpdateAccountInfo(resp.MoneyCurrent, resp.PointsCurrent, resp.IsInLoyality, resp.Currency, sep))
			{
				return;
			}

			if (OnAccountDataUpdated != null)
			{
				OnAccountDataUpdated();
			}
		}

		/// <summary>
		/// Compares the five values with Config.Instance.AccountData and writes them only if any
		/// differs; returns true after writing, false when nothing changed or a write threw. Money
		/// is compared as double, so 10.50m matches a stored 10.5.
		/// </summary>
		private bool UpdateAccountInfo(decimal money, int points, bool loyal, string curr, char separator)
		{
			try
			{
				var inf = Config.Instance.AccountData;

				if ((double) (decimal) money == inf.Money && points == inf.Points && loyal == inf.IsLoyalUser && curr == inf.CurrencySymbol && separator == inf.DecimalSeparator)
				{
					inf.Points = points;
					return false;
				}

				inf.CurrencySymbol = curr;
				inf.DecimalSeparator = separator;
				inf.IsLoyalUser = loyal;
				inf.Money = (double) (decimal) money;
				inf.Points = points;

				return true;
			}
			catch (Exception ex)
			{
				Log.Warning(this, "failed to update account info: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// Returns the request's SubscriptionId as it is when the thread starts; this overload
		/// never assigns it, and the reply arrives only through the events.
		/// </summary>
		public long CheckAccountBalance(long documentId)
		{
			var req = new BalanceRequest(CatalogueConsts.CatalogueHost);
			req.Login = Config.Instance.UserName;
			req.Password = Config.Instance.Password;
			req.DeviceId = Config.Instance.DeviceId;
			req.Id = documentId;

			LaunchBalanceCheckThread(req);

			return req.SubscriptionId;
		}

		/// <summary>
		/// A passed subscription id is copied into the request and returned unchanged; otherwise
		/// the request's own value is returned.
		/// </summary>
		public long CheckAccountBalance(DetailedItemNewResponse item, long? futureVersion, long? subscriptionId)
		{
			var req = CreateBalanceRequest(item, futureVersion, subscriptionId);

			LaunchBalanceCheckThread(req);

			return req.SubscriptionId;
		}

		private BalanceRequest CreateBalanceRequest(DetailedItemNewResponse details, long? futureVersion, long? subId)
		{
			var req = new BalanceRequest(CatalogueConsts.CatalogueHost);

			fillRequest(req, details, futureVersion);

			if (subId != null)
				req.SubscriptionId = subId.Value;

			return req;
		}

		/// <summary>
		/// Runs on a named thread that, unlike the buy thread, isn't marked as background. On
		/// success OnCheckBalanceCompleted fires first, then unlimited state and AccountData are
		/// updated, so handlers run before AccountData reflects the reply.
		/// </summary>
		private void LaunchBalanceCheckThread(BalanceRequest req)
		{
			new Thread(() =>
				{
					try
					{
						var resp = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort).SendNew<AccountInfoNewResponse>(req, CatalogueConnection.UseSsl);

						if (OnCheckBalanceCompleted != null)
							OnCheckBalanceCompleted(null, resp);
	
						SyncManager.Instance.ProcessUnlimitedUpdate(resp.UnlimitedDetails);
						FireAccountDataReceived(resp);
					}
					catch (LoginRequiredException)
					{
						if (OnUserLoginRequested != null)
							OnUserLoginRequested();
					}
					catch (Exception ex)
					{
						// Any other failure is logged and reported to OnCheckBalanceCompleted with
						// a null response.
						Log.Warning(this, "Exception when checking account state: {0}", ex);
						if (OnCheckBalanceCompleted != null)
							OnCheckBalanceCompleted(ex, null);
					}
				})
			{Name = "launchBalanceCheckThread"}.Start();
		}

		/// <summary>
		/// Obsolete as an error, so any call fails to compile; the body only throws
		/// NotSupportedException.
		/// </summary>
		[Obsolete("use StartTransaction instead", true)]
		public async System.Threading.Tasks.Task<long> SubcribeAudioAsync(long ebookId, long? audioId = null)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Buys by id alone, so no Version is sent and no buffered details are dropped.
		/// OnlyUnlimited follows Config.Instance.CanPurchaseUnlimited unless forceStandardPurchase
		/// is true, in which case it keeps the request's default.
		/// </summary>
		public void StartTransaction(long bookId, int points = 0, bool chargeFromUnlimitedPaymentMethod = false, bool forceStandardPurchase = false)
		{
			var req = new BuyRequest(CatalogueConsts.CatalogueHost);

			fillRequest(req, bookId, false, null, null);

			req.ChargeFromUnlimitedPaymentMethod = chargeFromUnlimitedPaymentMethod;
			if (!forceStandardPurchase)
				req.OnlyUnlimited = Config.Instance.CanPurchaseUnlimited;
			// Points of zero or below are sent as -1: 0 gives -1 and 150 gives 150.
			req.PointsToUse = points > 0 ? points : -1;
			req.ForceStandardPurchase = forceStandardPurchase;

			LaunchBuyThread(req, bookId, null);
		}

		/// <summary>
		/// OnlyUnlimited comes from the caller, while ChargeFromUnlimitedPaymentMethod and
		/// ForceStandardPurchase keep the request's defaults.
		/// </summary>
		public void StartTransaction(long bookId, bool onlyUnlimited, int points = 0)
		{
			var req = new BuyRequest(CatalogueConsts.CatalogueHost);

			fillRequest(req, bookId, false, null, null);

			req.OnlyUnlimited = onlyUnlimited;
			req.PointsToUse = points > 0 ? points : -1;

			LaunchBuyThread(req, bookId, null);
		}

		/// <summary>
		/// Returns futureDownload as passed through fillRequest; when non-null, the item's buffered
		/// details are dropped after a successful buy.
		/// </summary>
		public long? StartTransaction(DetailedItemNewResponse item, long? futureDownload, long? subId, int points)
		{
			long? firstVer;
			var req = CreateBuyRequest(item, futureDownload, subId, out firstVer, points, null);

			LaunchBuyThread(req, item.Id, firstVer);

			return firstVer;
		}

		public long? StartTransaction(DetailedItemNewResponse item, long? futureDownload, long? subId, int points, string promoCode)
		{
			long? firstVer;
			var req = CreateBuyRequest(item, futureDownload, subId, out firstVer, points, promoCode);

			LaunchBuyThread(req, item.Id, firstVer);

			return firstVer;
		}

		/// <summary>
		/// Virtual so subclasses can build the request differently; firstSubscribedVersion is the
		/// futureDownload value fillRequest returns.
		/// </summary>
		protected virtual BuyRequest CreateBuyRequest(DetailedItemNewResponse item, long? futureDownload, long? subId, out long? firstSubscribedVersion, int points, string promoCode)
		{
			var req = new BuyRequest(CatalogueConsts.CatalogueHost);

			firstSubscribedVersion = fillRequest(req, item, futureDownload);

			req.OnlyUnlimited = Config.Instance.CanPurchaseUnlimited;

			if (subId != null)
				req.SubscriptionId = subId.Value;

			req.PointsToUse = points > 0 ? points : -1;

			return req;
		}

		/// <summary>
		/// On success OnBuyCompleted gets the reply first. If it is an AccountInfoBuyNewResponse,
		/// money and points are written to AccountData and OnAccountDataUpdated fires, without the
		/// change check used for balance replies.
		/// </summary>
		private void LaunchBuyThread(BuyRequest req, long id, long? firstVer)
		{
			new Thread(() =>
							{
								try
								{
									BuyStatusNewResponse ack = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort).SendNew<BuyStatusNewResponse>(req, CatalogueConnection.UseSsl, BUY_TIMEOUT);

									// A non-null firstVer means the request carried a future
									// version, so the cached item details are removed before the
									// completion event.
									if (firstVer != null)
									{
										itemCache.RemoveFromBuffer(id);
									}

									FireBuyCompletedEvent(null, ack);

									if (ack is AccountInfoBuyNewResponse)
									{
										var buyack = (AccountInfoBuyNewResponse)ack;

										Config.Instance.AccountData.Money = (double) (decimal) buyack.AccountMoney;
										Config.Instance.AccountData.Points = buyack.AccountPoints;

										if (OnAccountDataUpdated != null)
											OnAccountDataUpdated();
									}
								}
								catch (LoginRequiredException ex)
								{
									// Copied to a local so the check and the call use the same
									// delegate; with no login subscriber the exception goes to
									// OnBuyCompleted instead.
									var task = OnUserLoginRequested;

									if (task != null) task();
									else FireBuyCompletedEvent(ex, null);
								}
								catch (Exception ex)
								{
									Log.Warning(this, "Exception when buying item: {0}", ex);

									FireBuyCompletedEvent(ex, null);
								}
							}) { Name = "launchBuyThread", IsBackground = true }.Start();
		}

		protected void FireBuyCompletedEvent(Exception e, BuyStatusNewResponse resp)
		{
			// The local copy keeps the check and the call on the same delegate even if the event
			// is cleared, for example by Dispose, in between.
			var task = OnBuyCompleted;
			if (task != null) 
				task(e, resp);
		}

		protected long? fillRequest(AbstractDownloadRequest req, DetailedItemNewResponse details, long? futureDownload)
		{
			// Items whose CategoryId is 3 are passed on as isPaper, which makes fillRequest set a
			// Version.
			return fillRequest(req, details.Id, details.CategoryId == 3, futureDownload, details.BookVersion);
		}

		/// <summary>
		/// Sets credentials and id; Version is written only when isPaper is set, with
		/// futureDownload taking precedence over version, e.g. futureDownload 7 and version 5 give
		/// 7. With isPaper set and both null, version.Value throws InvalidOperationException.
		/// Returns futureDownload as given.
		/// </summary>
		protected long? fillRequest(AbstractDownloadRequest req, long id, bool isPaper, long? futureDownload, long? version)
		{
			req.Login = Config.Instance.UserName;
			req.Password = Config.Instance.Password;
			req.DeviceId = Config.Instance.DeviceId;
			req.Id = id;

			if (isPaper)
			{
				if (futureDownload != null)
				{
					req.Version = futureDownload.Value;
				}
				else
				{
					req.Version = version.Value;
				}
			}

			return futureDownload;
		}

		/// <summary>
		/// Clears every event so still-running threads reach no subscribers; the threads themselves
		/// are not stopped.
		/// </summary>
		public void Dispose()
		{
			OnAccountDataUpdated = null;
			OnBuyCompleted = null;
			OnCheckBalanceCompleted = null;
			OnUserLoginRequested = null;
		}
	}
}
