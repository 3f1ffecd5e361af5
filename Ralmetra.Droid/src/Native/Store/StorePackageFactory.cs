/*
 * Builds a store package from Google Play SkuDetails and backend packet data. The Play price in
 * micros becomes a decimal amount, and the ISO 8601 subscription period becomes localised term
 * text. Trial eligibility decides whether the offer text announces the trial or the price. The
 * texts, the backend rows and the original SkuDetails go into a DroidStorePackage.
 * SubscriptionLength never throws; on an empty or unparsable period it falls back to the
 * single-month text.
 */
namespace Ralmetra.Droid.Native.Store
{
    #region Usings

    using System;
    using System.Globalization;
    using System.Linq;
    using global::Android.BillingClient.Api;
    using Optional;
    using Optional.Collections;
    using Optional.Linq;
    using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
    using Ralmetra.Core.Utils.Client.Extensions;
    using Ralmetra.Extensions;
    using Ralmetra.Mobile.Common;
    using Ralmetra.Mobile.Localization;
    using Ralmetra.Store;

    #endregion

    public static class StorePackageFactory
    {
        /// <summary>
        /// Play prices are in micros. For example, 4990000 / 1000000 gives 4.99.
        /// </summary>
        private static readonly decimal GpPriceUnit = 1000000M;

        public static StorePackage Create(SkuDetails gpData, UnlPacketData backendData, bool isTrialEligible)
        {
            if (gpData == null)
            {
                throw new ArgumentNullException(nameof(gpData));
            }

            if (backendData == null)
            {
                throw new ArgumentNullException(nameof(backendData));
            }

            var gpPrice = gpData.PriceAmountMicros / GpPriceUnit;
            // Lower-cased with the current culture, so "USD" becomes "usd".
            var currencyCode = gpData.PriceCurrencyCode.ToLower(CultureInfo.CurrentCulture);
            var subsLength = SubscriptionLength(gpData.SubscriptionPeriod, StringResources.AppStore_SubsSingleMonth);
            // For example "4.99 usd" followed by the localised term text.
            var singleTermPriceDescription = $"{gpPrice} {currencyCode} {subsLength}";

            string offerDescription;
            string termLengthDescription;

            // If eligible, the offer shows the trial length in days and the term line shows the
            // price. Otherwise the offer is the price, and the term line mentions a trial only
            // when one is present.
            if (isTrialEligible)
            {
                offerDescription = string.Format(
                    StringResources.Store_BuyButtonTrialFormat,
                    gpData.FreeTrialPeriod.GpTrialLengthInDays());
                
                termLengthDescription = string.Format(
                    StringResources.Store_SubscriptionFormat,
                    singleTermPriceDescription);
            }
            else
            {
                offerDescription = singleTermPriceDescription;
                // A null trial period, or one of zero or fewer days, leaves the term line empty.
                termLengthDescription = gpData
                    .FreeTrialPeriod
                    .SomeNotNull()
                    .Map(period => period.GpTrialLengthInDays())
                    .Where(trialLength => trialLength > 0)
                    .Map(trialLength => string.Format(StringResources.AppStore_TrialFormatDays, trialLength))
                    .ValueOr(string.Empty);
            }

            // Materialised with ToList when the package is built, so the package holds a fixed
            // list.
            var rows = backendData
                .StorePackageRowInfos();

            return new DroidStorePackage(
                gpData.Sku,
                backendData.PacketName,
                offerDescription,
                termLengthDescription,
                backendData.IsHighlighted,
                rows.ToList(),
                gpData);
        }

        /// <summary>
        /// Catches everything, so a bad period cannot break package creation.
        /// </summary>
        private static string SubscriptionLength(string gpPeriod, string defaultValue)
        {
            try
            {
                if (string.IsNullOrEmpty(gpPeriod))
                {
                    return defaultValue;
                }

                // Skips the leading 'P' and reads the digits up to the unit letter. "P3M" gives
                // count 3 and unit 'M'. Only one number-unit pair is read, and the unit comes from
                // the last character.
                var digits = gpPeriod
                    .Skip(1)
                    .TakeWhile(char.IsDigit)
                    .ToList();
                
                // With no digits, as in "P", the empty string fails to convert and throws. The
                // catch below returns the default text.
                var count = Convert.ToInt32(string.Concat(digits));

                // Days give an empty suffix; weeks and years give fixed texts. For months: 1 gives
                // the single-month text; from 2 up to below Consts.Plurals.MonthPlural gives the
                // count, a non-breaking space and the few-months word; larger counts give the
                // "every" form with the plural word. An unknown unit letter throws and is caught.
                return gpPeriod.Last() switch
                {
                    'D' => string.Empty,
                    'W' => StringResources.AppStore_SubsWeek,
                    'M' => count switch
                    {
                        1 => StringResources.AppStore_SubsSingleMonth,
                        > 1 and < Consts.Plurals.MonthPlural => $"{count}{Consts.Nbsp}{StringResources.AppStore_SubsFewMonth}",
                        _ => $"{StringResources.AppStore_SubsEvery} {count}{Consts.Nbsp}{StringResources.AppStore_SubsPluralMonth}",
                    },
                    'Y' => StringResources.AppStore_SubsYear,
                    _ => throw new ArgumentOutOfRangeException(nameof(gpPeriod), $"{gpPeriod.Last()} is not supported"),
                };
            }
            catch (Exception ex)
            {
                // The failure is reported against the period string, and the caller gets the
                // default text.
                gpPeriod.LogReport(ex, nameof(SubscriptionLength));

                return defaultValue;
            }
        }
    }
}
