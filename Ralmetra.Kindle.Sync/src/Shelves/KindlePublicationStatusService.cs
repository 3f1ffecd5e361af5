/*
 * Reconciles the stored shelf publications with what is actually on the Kindle device.
 * UpdateStatuses reads the device root path from settings and lists this app's publications on the
 * device. Inside a publication repository it then marks each stored shelf publication as present
 * on the device or as previously downloaded, and finally returns the device list. If no root path
 * is set, it throws InvalidOperationException before the device or the database is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync.Shelves;

public class KindlePublicationStatusService : IKindlePublicationStatusService
{
    private readonly IKindleDevice _kindleDevice;
    private readonly IKindleRealmFactory _kindleRealmFactory;

    public KindlePublicationStatusService(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));

        _kindleDevice = container.Resolve<IKindleDevice>();
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
    }

    public IList<IKindlePublicationOnDevice> UpdateStatuses()
    {
        Option<string> deviceRootPathOption = GetDeviceRootPath();
        
        return deviceRootPathOption.Match(
            deviceRootPath =>
            {
                List<IKindlePublicationOnDevice> publicationsOnDevice = 
                    _kindleDevice.ListRalmetraPublications(deviceRootPath)
                        .ToList();

                // Remote ids are put in a hash set so each stored publication's membership check
                // is a direct lookup. Duplicate ids on the device collapse here but remain in the
                // returned list.
                HashSet<long> publicationsOnDeviceIds = publicationsOnDevice
                    .Select(x => x.RemoteId)
                    .ToHashSet();

                this.LogDebug(
                    $"{nameof(UpdateStatuses)} {publicationsOnDevice.Count} publications found on device");

                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(
                    publicationRepository =>
                        UpdateStatusesInDatabase(publicationRepository, publicationsOnDeviceIds));

                return publicationsOnDevice;
            },
            () => throw new InvalidOperationException("Device root path is not set"));
    }

    private Option<string> GetDeviceRootPath()
        => _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
            settingsRepository => settingsRepository.KindleConfig.DeviceRootPath);

    private static void UpdateStatusesInDatabase(IKindlePublicationRepository publicationRepository, 
        ICollection<long> publicationsOnDeviceIds)
    {
        var publications = 
            publicationRepository.GetAllShelvePublications();

        // A publication on the device is flagged as downloaded and set to PublicationAtDevice. One
        // that is absent but was flagged earlier becomes WasAlreadyDownloadedInUnlimited, unless
        // its status is NotReadyToSync, which is left alone. One that is absent and never flagged
        // is not changed.
        foreach (var publication in publications)
        {
            if (publicationsOnDeviceIds.Contains(publication.RemoteId))
            {
                publication.MarkAsAlreadyDownloadedInUnlimited();
                publication.UpdateDeviceStatus(KindleDevicePublicationStatus.PublicationAtDevice);
            }
            else if (publication.WasAlreadyDownloadedInUnlimited &&
                     publication.DeviceStatus != KindleDevicePublicationStatus.NotReadyToSync)
            {
                publication.UpdateDeviceStatus(KindleDevicePublicationStatus.WasAlreadyDownloadedInUnlimited);
            }
        }
    }
}
