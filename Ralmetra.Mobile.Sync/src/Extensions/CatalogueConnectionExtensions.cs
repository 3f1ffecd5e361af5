/*
 * Extension methods on ICatalogueConnection that build catalogue-service requests and send them
 * with conn.SendNew and CatalogueConnection.UseSsl. Most methods open a realm through
 * IRealmFactory.WithRealm only long enough to read the app config and copy the device id, user
 * name and password onto the request; the request is sent after the realm callback returns.
 * GetAudioToc also downloads a zip from the URL in the reply and deserializes the JSON in its
 * single entry. DeleteAccount builds and sends its request through Option chaining and turns
 * failures into a message instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Exceptions;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Exceptions;
using Newtonsoft.Json;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class CatalogueConnectionExtensions
    {
        /// <summary>
        /// Unlike the other methods here, this one refuses to run for a device that is not
        /// activated. The server reply only says where the table of contents is; the content itself
        /// is downloaded and unpacked below.
        /// </summary>
        public static async Task<AudioTocItem[]> GetAudioToc(this ICatalogueConnection conn, long audioId)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            if (audioId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(audioId), audioId, "must be positive");
            }
            // The InvalidOperationException thrown inside the callback propagates out of
            // WithRealm, so no request is sent.
            GetAudioTocRequest req = IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
            {
                IAppConfig appConfig = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm).AppConfig;
                if (!appConfig.IsActivated)
                {
                    throw new InvalidOperationException("need to be logged in to do this");
                }
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                var client = new GetAudioTocRequest(connectionSettings.CatalogueServiceUrl)
                {
                    EbookId = audioId
                };
                // MatchSome sets a property only when the option holds a value, so a missing
                // credential leaves that request property at its default.
                appConfig.DeviceId.MatchSome(deviceId => client.DeviceId = deviceId);
                appConfig.UserName.MatchSome(userName => client.Login = userName);
                appConfig.Password.MatchSome(pass => client.Password = pass);
                return client;
            });
            // SendNew is called synchronously here; only the download and copy below are awaited.
            var response = conn.SendNew<AudioTocResponse>(req, CatalogueConnection.UseSsl);
            using (var httpClient = HttpHandlerFactory.CreateClient(HttpHandlerKind.Download))
            {
                using (var stream = await httpClient.GetStreamAsync(response.DownloadUrl))
                {
                    // DownloadSize is only the buffer's starting capacity; the MemoryStream still
                    // grows if the body turns out to be larger.
                    using (var buffer = new MemoryStream((int)response.DownloadSize))
                    {
                        await stream.CopyToAsync(buffer);

                        // CopyToAsync leaves the position at the end of the data, so it is rewound
                        // before ZipArchive reads the buffer.
                        buffer.Position = 0;
                        using (var zipArchive = new ZipArchive(buffer, ZipArchiveMode.Read))
                        {
                            // Single throws InvalidOperationException if the archive has no
                            // entries or more than one entry.
                            using (var itemStream = zipArchive.Entries.Single().Open())
                            {
                                var serializer = new JsonSerializer();
                                using (StreamReader sr = new StreamReader(itemStream))
                                using (JsonTextReader reader = new JsonTextReader(sr))
                                {
                                    // The entry's root must be a JSON array of AudioTocItem.
                                    return serializer.Deserialize<AudioTocItem[]>(reader);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works without activation: credentials are attached only when the device is activated,
        /// otherwise the request goes out with just the ebook id.
        /// </summary>
        public static AvailableAudioData[] ListAvailableVoices(this ICatalogueConnection conn, long ebookId)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            if (ebookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ebookId), ebookId, "must be positive");
            }
            var req = IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
            {
                var settings = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                var client = new GetAvailableAudioRequest(connectionSettings.CatalogueServiceUrl)
                {
                    EbookId = ebookId
                };
                IAppConfig appConfig = settings.AppConfig;
                if (appConfig.IsActivated)
                {
                    appConfig.DeviceId.MatchSome(deviceId => client.DeviceId = deviceId);
                    appConfig.UserName.MatchSome(userName => client.Login = userName);
                    appConfig.Password.MatchSome(pass => client.Password = pass);
                }
                return client;
            });

            var response = conn.SendNew<AvailableAudioResponse>(req, CatalogueConnection.UseSsl);
            // Items is returned as the server sent it.
            return response.Items;
        }

        /// <summary>
        /// Uses the same conditional-credential pattern as ListAvailableVoices, but returns only
        /// the status field of the reply.
        /// </summary>
        public static GetTtsResultStatuses GenerateTtsRequest(this ICatalogueConnection conn, long ebookId)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            if (ebookId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ebookId), ebookId, "must be positive");
            }

            var req = IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
            {
                var settings = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                var client = new GetTtsRequest(connectionSettings.CatalogueServiceUrl)
                {
                    EbookId = ebookId
                };
                IAppConfig appConfig = settings.AppConfig;
                if (appConfig.IsActivated)
                {
                    appConfig.DeviceId.MatchSome(deviceId => client.DeviceId = deviceId);
                    appConfig.UserName.MatchSome(userName => client.Login = userName);
                    appConfig.Password.MatchSome(pass => client.Password = pass);
                }
                return client;
            });

            var response = conn.SendNew<GetTtsResponse>(req, CatalogueConnection.UseSsl);
            return response.Status;
        }

        /// <summary>
        /// Needs no login and no realm. The device id comes from ISettingsReader with a fallback
        /// default, and it is sent together with the caller's hardware data.
        /// </summary>
        public static PacketListResponse ActiveStoreResponse(this ICatalogueConnection conn, HardwareData hardwareData)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            if (hardwareData == null)
            {
                throw new ArgumentNullException(nameof(hardwareData));
            }
            long deviceId = IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings(config => config.DeviceIdOrDefault);

            var client = new ListStartPacketsReq(IoCContainer.Instance.Resolve<IConnectionSettings>().CatalogueServiceUrl)
            {
                DeviceId = deviceId,
                HardwareInfo = hardwareData
            };

            return conn.SendNew<PacketListResponse>(client, CatalogueConnection.UseSsl);
        }

        /// <summary>
        /// Unlike the activated-only checks above, credentials are copied whenever present,
        /// regardless of activation. This request type takes them through UserName rather than
        /// Login.
        /// </summary>
        public static ManagementTransactionResponse StartSubscriptionWithExternalService(this ICatalogueConnection conn, Ralmetra.Core.Comm.Domain serviceName, string serviceData)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            if (serviceData == null)
            {
                throw new ArgumentNullException(nameof(serviceData));
            }
            var req = IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
            {
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                var settings = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);
                var client = new StartWithExtServiceReq(connectionSettings.CatalogueServiceUrl)
                {
                    ServiceName = serviceName,
                    ServiceData = serviceData,
                    TrialId = 0,
                    NextPeriodId = 0
                };
                IAppConfig appConfig = settings.AppConfig;
                appConfig.DeviceId.MatchSome(deviceId => client.DeviceId = deviceId);
                appConfig.UserName.MatchSome(userName => client.UserName = userName);
                appConfig.Password.MatchSome(pass => client.Password = pass);
                return client;
            });

            return conn.SendNew<ManagementTransactionResponse>(req, CatalogueConnection.UseSsl);
        }

        /// <summary>
        /// A successful deletion is reported as None and a failure as Some(message). If no request
        /// can be built, FlatMap skips sending and the result is also None, the same as success.
        /// </summary>
        public static Option<string> DeleteAccount(this ICatalogueConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn));
            }
            return CreateDeleteAccountRequest().FlatMap(req => SendDeleteAccountRequest(conn, req));
        }

        private static Option<DeleteAccountRequest> CreateDeleteAccountRequest()
        {
            return IoCContainer.Instance.Resolve<IRealmFactory>().WithRealm(realm =>
            {
                var settings = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);
                IAppConfig appConfig = settings.AppConfig;
                // Each Apply feeds one option into the next parameter of this function, so the
                // calls must stay in the lambda's parameter order: device id, login, password.
                return new Func<long, string, string, DeleteAccountRequest>((deviceId, login, password) =>
                         new DeleteAccountRequest(IoCContainer.Instance.Resolve<IConnectionSettings>().CatalogueServiceUrl, login, password, deviceId))
                    .Some()
                    .Apply(appConfig.DeviceId)
                    .Apply(appConfig.UserName)
                    .Apply(appConfig.Password);
            });
        }

        /// <summary>
        /// Catches every exception so that callers always get a message rather than an exception.
        /// </summary>
        private static Option<string> SendDeleteAccountRequest(ICatalogueConnection conn,
            DeleteAccountRequest req)
        {
            try
            {
                var response = conn.SendNew<DeleteAccountResponse>(req, CatalogueConnection.UseSsl);
                // Only an Ok status counts as success; every other status falls through to the
                // error path.
                if (response.Status == DeleteAccountResponse.DeleteStatus.Ok)
                {
                    return Option.None<string>();
                }
                // The logged text includes the login and the returned status. The user sees only
                // the message built on the next line.
                string message = $"unable to delete {req.Login} with result {response.Status}";
                req.LogReport(new DeleteAccountException(message), message);
                // Uses the server's message when it is not null; otherwise falls back to the
                // localized generic error.
                return response.Message.SomeNotNull().ValueOr(StringResources.DeleteAccountUnknownError).Some();
            }
            catch (Exception ex)
            {
                // Only exceptions classed as unknown are reported. Known errors are still
                // swallowed and produce the generic message below.
                if (ex.IsUnknownError())
                {
                    req.LogReport(new DeleteAccountException(ex), ex.Message);
                }
            }
            // Reached only after an exception, because both branches of the try return.
            return StringResources.DeleteAccountUnknownError.Some();
        }
    }
}
