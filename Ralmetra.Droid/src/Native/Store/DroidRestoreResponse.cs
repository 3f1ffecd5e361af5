/*
 * Immutable result of restoring a Google Play purchase: Ok with the Purchase, or NoActivePackage
 * or Error with a message. The private constructors set only the Option that fits the status and
 * leave the other None. The public factories reject a null purchase or a blank message before
 * calling them.
 */
using System;
using Android.BillingClient.Api;
using Optional;

namespace Ralmetra.Droid.Native.Store
{
    public class DroidRestoreResponse
    {
        public static DroidRestoreResponse Success(Purchase purchase)
        {
            if (purchase == null)
                throw new ArgumentNullException(nameof(purchase));

            return new DroidRestoreResponse(purchase);
        }

        public static DroidRestoreResponse NoActivePackage(string errorMessage)
        {
            // Blank messages are rejected so that every failed response carries readable text in
            // ErrorMessage.
            if (string.IsNullOrWhiteSpace(errorMessage))
                throw new ArgumentException("errorMessage is null or whitespace.");

            return new DroidRestoreResponse(DroidRestoreStatus.NoActivePackage, errorMessage);
        }

        public static DroidRestoreResponse Error(string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(errorMessage))
                throw new ArgumentException("errorMessage is null or whitespace.");

            return new DroidRestoreResponse(DroidRestoreStatus.Error, errorMessage);
        }

        private DroidRestoreResponse(Purchase purchase)
        {
            Purchase = purchase.Some();
            Status = DroidRestoreStatus.Ok;
        }

        private DroidRestoreResponse(DroidRestoreStatus status, string errorMessage)
        {
            Status = status;
            ErrorMessage = errorMessage.Some();
        }

        public DroidRestoreStatus Status { get; }
        public Option<string> ErrorMessage { get; }
        public Option<Purchase> Purchase { get; }
    }
}
