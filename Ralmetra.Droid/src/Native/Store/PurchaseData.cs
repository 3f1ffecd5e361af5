using System;
using Newtonsoft.Json;

namespace Ralmetra.Droid.Native.Store
{
    /// <summary>
    /// The Google Play purchase the server checks before it starts the subscription: sent as JSON
    /// service data with the keys of Play's purchase record.
    /// </summary>
    public class PurchaseData
    {
        public PurchaseData(string packageName, string productId, string purchaseToken)
        {
            PackageName = packageName ?? throw new ArgumentNullException(nameof(packageName));
            ProductId = productId ?? throw new ArgumentNullException(nameof(productId));
            PurchaseToken = purchaseToken ?? throw new ArgumentNullException(nameof(purchaseToken));
        }

        [JsonProperty("packageName")]
        public string PackageName { get; }

        [JsonProperty("productId")]
        public string ProductId { get; }

        [JsonProperty("purchaseToken")]
        public string PurchaseToken { get; }
    }
}
