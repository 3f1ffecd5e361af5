/*
 * Creates available-formats clients that all share one lazily built HttpClient, each pointed at
 * the server address read from settings when it is created.
 */
using System;
using System.Net.Http;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Sync.Publications.Formats
{
    public class AvailableFormatsClientFactory : IAvailableFormatsClientFactory
    {
        /// <summary>
        /// Lazy runs HttpHandlerFactory.CreateClient once, on the first CreateClient call, and
        /// every later client reuses that instance.
        /// </summary>
        private static readonly Lazy<HttpClient> Client = new Lazy<HttpClient>(HttpHandlerFactory.CreateClient);
        private readonly ISettingsReader _settingsReader;

        private static HttpClient HttpClient => Client.Value;

        public AvailableFormatsClientFactory(ISettingsReader settingsReader)
        {
            _settingsReader = settingsReader ?? throw new ArgumentNullException(nameof(settingsReader));
        }

        public IAvailableFormatsClient CreateClient()
        {
            // The address is re-read on each call, so a changed setting applies to the next client
            // created.
            var serverAddress = _settingsReader.GetSettings<string>(appConfig => appConfig.ServerAddress);
            var serverAddressWithProtocol = "https://" + serverAddress + "/svc/app3";
            return new AvailableFormatsClient(HttpClient, new AvailableFormatsClientOptions(serverAddressWithProtocol));
        }
    }
}
