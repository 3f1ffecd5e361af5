/*
 * Records a device activation in the Kindle realm. It reads the stored device id from settings.
 * When an id is stored and differs from the id in the new activation response, it clears every
 * stored publication and resets the unlimited info to the new response. It then saves the new
 * device id, serial number and dat file path. Activations are serialized by a private lock, and
 * the settings read and the save run inside one WithRealm callback.
 */
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Kindle.Domain
{
    public class KindleActivationWorkflow : IKindleActivationWorkflow
    {
        public KindleActivationWorkflow(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        }

        public void Activate(IKindleActivationPayload payload)
        {
            if (payload is null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            lock (_activateSync)
            {
                _kindleRealmFactory.WithRealm(realm =>
                {
                    var kindleSettingsRepository = _kindleRealmFactory.GetRealmRepository<IKindleSettingsRepository>(realm);
                    var kindleConfig = kindleSettingsRepository.KindleConfig;
                    var storedDeviceId = kindleConfig.DeviceId;

                    // When no device id is stored the option is empty and nothing is cleared, and
                    // an equal id also leaves the data in place, so only a switch to another
                    // device drops the stored publications.
                    storedDeviceId
                        .Filter(storedDeviceId => storedDeviceId != payload.Response.DeviceId)
                        .MatchSome(_ =>
                        {
                            _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
                            {
                                repository.Clear();
                            });

                            _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository>(repository =>
                            {
                                repository.Reset();
                                repository.Update(payload.Response);
                            });
                        });

                    // Runs in every case, after any clearing, so the stored configuration matches
                    // the latest activation response.
                    kindleConfig.SaveKindleConfig(payload.Response.DeviceId,
                        (string)payload.SerialNumber,
                        payload.DatFilePath);
                });
            }
        }

        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly object _activateSync = new object();
    }
}
