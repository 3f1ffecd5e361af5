namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Kindle logout error codes
/// </summary>
public enum KindleLogoutErrorCode
{
    /// <summary>
    /// Logout is already in progress
    /// </summary>
    AlreadyInProgress,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError
}
