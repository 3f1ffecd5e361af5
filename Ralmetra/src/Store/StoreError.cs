/*
 * Names six store failure cases, from a missing network to server maintenance.
 */
namespace Ralmetra.Store
{
    public enum StoreError
    {
        NoNetwork,
        GeneralError,
        NoAvailablePackages,
        CannotMakePayments,
        StoreUnavailable,
        MaintenanceOnServerError
    }
}
