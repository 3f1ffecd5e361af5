using System;
using Optional;

namespace Ralmetra.Store
{
    /// <summary>
    /// Why the store has no packages to show; MaintenanceOnServerError carries the server's exception.
    /// </summary>
    public class StoreErrorResponse
    {
        private StoreErrorResponse(StoreError status, Option<Exception> exception)
        {
            Status = status;
            Exception = exception;
        }

        public StoreError Status { get; }
        public Option<Exception> Exception { get; }

        public static StoreErrorResponse GeneralError() => new(StoreError.GeneralError, Option.None<Exception>());
        public static StoreErrorResponse NoNetwork() => new(StoreError.NoNetwork, Option.None<Exception>());
        public static StoreErrorResponse CannotMakePayments() => new(StoreError.CannotMakePayments, Option.None<Exception>());
        public static StoreErrorResponse NoAvailablePackages() => new(StoreError.NoAvailablePackages, Option.None<Exception>());
        public static StoreErrorResponse StoreUnavailable() => new(StoreError.StoreUnavailable, Option.None<Exception>());

        public static StoreErrorResponse MaintenanceOnServerError(Exception exception) =>
            new(StoreError.MaintenanceOnServerError, (exception ?? throw new ArgumentNullException(nameof(exception))).Some());
    }
}
