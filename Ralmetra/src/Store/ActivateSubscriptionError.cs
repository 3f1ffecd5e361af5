namespace Ralmetra.Store
{
    /// <summary>
    /// Reasons why activating a subscription after purchase failed.
    /// </summary>
    public enum ActivateSubscriptionError
    {
        UnableToGetToken,
        ActivateAccountFailed,
        StartSubscriptionFailed,
        MergeAccountFailed, 
        CantMergeSameDomain,
        CantStartDuplicateSubscription,
        TrialPurchaseNotAllowed,
        /// <summary>
        /// The server knows no such package (an invalid or an already activated one).
        /// </summary>
        PackageNotExists,
        PackageExpired
    }
}
