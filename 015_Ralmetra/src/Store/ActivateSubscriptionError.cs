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
        TrialPurchaseNotAllowed
    }
}
