/*
 * StorePackage backed by Google Play SkuDetails, which must not be null. A free trial is offered
 * only when those details report a non-empty FreeTrialPeriod.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Ralmetra.Store;

namespace Ralmetra.Droid.Native.Store
{
    public class DroidStorePackage : StorePackage
    {
        public DroidStorePackage(string id, string title, string mainDescription, string secondaryDescription, bool isHighlighted, IEnumerable<StorePackageRowInfo> description, SkuDetails gpDetails) 
            : base(id, title, mainDescription, secondaryDescription, isHighlighted, description, false)
        {
            // Null details throw here, because AllowFreeTrial reads them without a check.
            GpDetails = gpDetails ?? throw new ArgumentNullException(nameof(gpDetails));
        }

        public SkuDetails GpDetails { get; }
        public override bool AllowFreeTrial => !string.IsNullOrEmpty(GpDetails.FreeTrialPeriod);
    }
}
