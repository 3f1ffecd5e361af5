/*
 * Extends the catalogue connection with an account-deletion attempt that returns an optional
 * string.
 */
using Ralmetra.Core.Comm.Client.Http;
using Optional;

namespace Ralmetra.Mobile.Sync.Connection;

public interface IExtendedCatalogueConnection : ICatalogueConnection
{
    Option<string> TryToDeleteAccount();
}
