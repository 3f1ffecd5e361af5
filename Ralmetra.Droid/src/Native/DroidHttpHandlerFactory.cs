using System;
using System.Net.Http;
using Ralmetra.Mobile.Common;
using Xamarin.Android.Net;

namespace Ralmetra.Droid.Native
{
  public class DroidHttpHandlerFactory : HttpHandlerFactory, Ralmetra.Kindle.Common.IKindleHttpHandlerFactory
  {
    public override HttpMessageHandler ProvideHandler(HttpHandlerKind kind)
    {
      // Every supported kind gets the same native Android handler; dev and production kinds differ
      // only upstream.
      switch (kind)
      {
        case HttpHandlerKind.CommDev:
        case HttpHandlerKind.Comm:
        case HttpHandlerKind.ApiDev:
        case HttpHandlerKind.Api:
        // The kinds the app's clients ask for (resolver, downloads, covers, reviews, push...).
        case HttpHandlerKind.Default:
        case HttpHandlerKind.General:
        case HttpHandlerKind.GeneralFast:
        case HttpHandlerKind.Download:
        case HttpHandlerKind.BookCover:
        case HttpHandlerKind.ReadShortLivedCache:
        case HttpHandlerKind.ResolverApi:
        case HttpHandlerKind.ReviewSync:
        case HttpHandlerKind.Android:
          return new AndroidClientHandler();
        default:
          // A new HttpHandlerKind value throws here until it is added to the list above.
          throw new ArgumentOutOfRangeException("kind", kind, "Unsupported handler kind");
      }
    }

    public override HttpMessageHandler ProvideHandler()
    {
      return new AndroidClientHandler();
    }

    /// <summary>
    /// The Kindle feature's cover downloads and remote streams go through the same native handler.
    /// </summary>
    public HttpClient CreateCoverDownloadClient() => new HttpClient(ProvideHandler());

    public HttpMessageHandler CreateKindleRemoteStreamHandler() => ProvideHandler();
  }
}
