/*
 * Maps a Play Billing response code to an optional user-facing message: the three service outage
 * codes share the network-disconnected text, and the listed store failures share one general store
 * error.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.BillingClient.Api;
    using Optional;
    using Ralmetra.Mobile.Localization;

    #endregion

    /// <summary>
    /// Any response code the switch does not list throws ArgumentOutOfRangeException instead of
    /// returning None. A newly handled code therefore needs its own arm. Callers only show a
    /// message when the result has a value, so ServiceTimeout yields the network text while
    /// UserCancelled yields nothing.
    /// </summary>
    public static class BillingResponseCodeExtensions
    {
        #region Methods

        /// <summary>
        /// Returns None for outcomes that need no message: success, user cancel, and an item
        /// already owned.
        /// </summary>
        public static Option<string> ToErrorMessage(this BillingResponseCode responseCode) =>
            responseCode switch
            {
                BillingResponseCode.ServiceTimeout => Option.Some(StringResources.NetworkDisconnected),
                BillingResponseCode.ServiceDisconnected => Option.Some(StringResources.NetworkDisconnected),
                BillingResponseCode.ServiceUnavailable => Option.Some(StringResources.NetworkDisconnected),

                BillingResponseCode.Ok => Option.None<string>(),
                BillingResponseCode.UserCancelled => Option.None<string>(),
                BillingResponseCode.ItemAlreadyOwned => Option.None<string>(),

                BillingResponseCode.FeatureNotSupported => Option.Some(StringResources.AppStore_GeneralError),
                BillingResponseCode.BillingUnavailable => Option.Some(StringResources.AppStore_GeneralError),
                BillingResponseCode.ItemUnavailable => Option.Some(StringResources.AppStore_GeneralError),
                BillingResponseCode.DeveloperError => Option.Some(StringResources.AppStore_GeneralError),
                BillingResponseCode.Error => Option.Some(StringResources.AppStore_GeneralError),
                BillingResponseCode.ItemNotOwned => Option.Some(StringResources.AppStore_GeneralError),

                _ => throw new ArgumentOutOfRangeException(nameof(responseCode), responseCode, null)
            };


        #endregion
    }
}
