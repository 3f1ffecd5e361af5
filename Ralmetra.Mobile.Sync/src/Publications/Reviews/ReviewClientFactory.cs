/*
 * Builds review API clients from the app config stored in the realm. It returns None unless a
 * server address, user name and password are all present. Every client shares one lazily created
 * HttpClient, and the client address is built from the stored host.
 */
using System;
using System.Net.Http;
using Ralmetra.Core.Api3.Reviews.Client;
using Ralmetra.Core.Api3.Reviews.Interfaces;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    public class ReviewClientFactory : IReviewClientFactory
    {
        private readonly IRealmFactory _realmFactory;

        /// <summary>
        /// Static, so every factory instance and client reuses one HttpClient made on first access.
        /// </summary>
        private static HttpClient HttpClient => Client.Value;

        public ReviewClientFactory(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public Option<IReviewApi> CreateReviewClient()
        {
            return _realmFactory.WithRealm(realm =>
            {
                // Settings are resolved through the global IoC container for this realm, not
                // through the injected container.
                var config = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm).AppConfig;
                // The three-argument function is applied one Option at a time, so the result is
                // Some only if all three are Some. A null address becomes None through
                // SomeNotNull. Example: Password None makes the whole result None.
                return new Func<string, string, string, IReviewApi>(CreateClient).Some()
                    .Apply(config.ServerAddress.SomeNotNull())
                    .Apply(config.UserName)
                    .Apply(config.Password);
            });
        }

        /// <summary>
        /// Lazy's default thread-safe mode runs the handler factory at most once, even under
        /// concurrent first use.
        /// </summary>
        private static Lazy<HttpClient> Client { get; } = new Lazy<HttpClient>(() =>
            HttpHandlerFactory.CreateClient(HttpHandlerKind.ReviewSync));

        private static IReviewApi CreateClient(string baseAddress, string userName, string password)
        {
            // The stored server address is a bare host, so the scheme (the server setting's) and
            // service path are added here.
            var baseUri = AppConstants.WebScheme + "://" + baseAddress + "/svc/reviews";
            // Combines the built URI, the app's constant API key and the user's credentials.
            var clientData = new ReviewsClientData(baseUri, AppConstants.AuthApiKey, userName, password);
            return new ReviewsClient(HttpClient, clientData);
        }
    }
}
