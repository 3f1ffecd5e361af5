using System.Net.Http;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Base of the platform's handler factories; CreateClient builds an HttpClient on the handler of
    /// the IHttpHandlerFactory registered in the container.
    /// </summary>
    public abstract class HttpHandlerFactory : IHttpHandlerFactory
    {
        public abstract HttpMessageHandler ProvideHandler(HttpHandlerKind kind);

        public abstract HttpMessageHandler ProvideHandler();

        public static HttpMessageHandler CreateHandler(HttpHandlerKind kind)
        {
            return IoCContainer.Instance.Resolve<IHttpHandlerFactory>().ProvideHandler(kind);
        }

        public static HttpClient CreateClient()
        {
            return new HttpClient(IoCContainer.Instance.Resolve<IHttpHandlerFactory>().ProvideHandler());
        }

        public static HttpClient CreateClient(HttpHandlerKind kind)
        {
            return new HttpClient(IoCContainer.Instance.Resolve<IHttpHandlerFactory>().ProvideHandler(kind));
        }
    }
}
