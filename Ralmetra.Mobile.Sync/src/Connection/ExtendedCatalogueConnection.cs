using Optional;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Mobile.Sync.Extensions;

namespace Ralmetra.Mobile.Sync.Connection;

/// <summary>
/// The catalogue connection of the app (host, port and timeout from the platform); the Kindle feature
/// uses the same kind of connection to its own address.
/// </summary>
public class ExtendedCatalogueConnection : CatalogueConnectionNew, IExtendedCatalogueConnection, IKindleCatalogueConnection
{
    public ExtendedCatalogueConnection(string host, int port, int timeout) : base(host, port, timeout)
    {
    }

    /// <summary>
    /// None when the account was deleted, else the message to show.
    /// </summary>
    public Option<string> TryToDeleteAccount() => this.DeleteAccount();
}
