// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.BillingClient (part 2):
// what the Play account behind every client holds. It starts empty: nothing offered, nothing held, no
// flow paid. Only a test's own calls change that (Offer, PayNextPurchaseFlow; the Android host's offer
// command, a person's setup of the store, also calls Offer); Reset empties it again.
using System.Collections.Generic;
using System.Linq;

namespace Android.BillingClient.Api
{
	public partial class BillingClient
	{
		static readonly object PlaySync = new object();
		static readonly List<SkuDetails> Offered = new List<SkuDetails>();
		static readonly List<Purchase> Held = new List<Purchase>();
		static Purchase _paidFlow;

		/// <summary>A test's own call: Play offers this product from now on.</summary>
		public static void Offer(SkuDetails product)
		{
			lock (PlaySync)
				Offered.Add(product);
		}

		/// <summary>
		/// A test's own call: the next purchase flow ends paid with this purchase, which Play then holds.
		/// </summary>
		public static void PayNextPurchaseFlow(Purchase purchase)
		{
			lock (PlaySync)
				_paidFlow = purchase;
		}

		public static void Reset()
		{
			lock (PlaySync)
			{
				Offered.Clear();
				Held.Clear();
				_paidFlow = null;
			}
		}

		static IList<SkuDetails> OfferedFor(SkuDetailsParams query)
		{
			lock (PlaySync)
				return Offered.Where(p => query.SkusList.Contains(p.Sku)).ToList();
		}

		static IList<Purchase> HeldPurchases()
		{
			lock (PlaySync)
				return Held.ToList();
		}

		static bool Acknowledge(string purchaseToken)
		{
			lock (PlaySync)
			{
				var purchase = Held.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
				if (purchase == null)
					return false;

				purchase.IsAcknowledged = true;
				return true;
			}
		}

		/// <summary>The paid flow ends with its purchase only for the product it was paid for.</summary>
		static Purchase TakePaidPurchase(BillingFlowParams flow)
		{
			lock (PlaySync)
			{
				var paid = _paidFlow;
				if (paid == null || flow.SkuDetails == null || !paid.Skus.Contains(flow.SkuDetails.Sku))
					return null;

				_paidFlow = null;
				paid.AccountIdentifiers = new AccountIdentifiers(flow.ObfuscatedAccountId);
				Held.Add(paid);
				return paid;
			}
		}
	}
}
