using System.Net.Http;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// The platform's HTTP message handlers, one per kind of use.
    /// </summary>
    public interface IHttpHandlerFactory
    {
        HttpMessageHandler ProvideHandler(HttpHandlerKind kind);

        HttpMessageHandler ProvideHandler();
    }
}
