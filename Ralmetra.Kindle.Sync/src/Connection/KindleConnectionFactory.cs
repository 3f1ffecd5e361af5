using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// Hands out the Kindle connections the container holds; AsLoggedUser signs a new core connection
/// in (without reading stats, which go with the sync), runs the action and always disconnects.
/// </summary>
public class KindleConnectionFactory : IKindleConnectionFactory
{
    private readonly IContainer _container;

    public KindleConnectionFactory(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public ICoreConnection CreateCore() => _container.Resolve<IKindleCoreConnection>();

    public ICatalogueConnection CreateCatalogue() => _container.Resolve<IKindleCatalogueConnection>();

    public T AsLoggedUser<T>(Func<ICoreConnection, T> doAction)
    {
        if (doAction == null)
        {
            throw new ArgumentNullException(nameof(doAction));
        }

        var connection = CreateCore();
        try
        {
            this.LogDebug($"{nameof(AsLoggedUser)} login");
            _container.Resolve<IKindleConnectionLoginHandler>().LoginWithoutStats(connection);
            return doAction(connection);
        }
        finally
        {
            connection.Disconnect();
        }
    }
}
