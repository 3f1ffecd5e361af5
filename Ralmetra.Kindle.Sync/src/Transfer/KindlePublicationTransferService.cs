/*
 * Copies downloaded publication files to the Kindle device and deletes them from it, publishing
 * events as each run starts and finishes. CopyContentToDevice needs both the device root path and
 * the serial number from settings. It matches the requested remote ids against locally downloaded
 * publications and resolves each file path with the serial number. It then streams each file to
 * the device under its AZW name and stores a transfer date. DeleteContentFromDevice passes the ids
 * to the device once a root path is found. Started and finished events come in pairs, even on
 * early return or exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Sync.Exceptions;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync.Transfer;

public class KindlePublicationTransferService : IKindlePublicationTransferService
{
    private readonly IKindleRealmFactory _kindleRealmFactory;
    private readonly IKindleDevice _kindleDevice;
    private readonly IKindlePublicationFileService _kindlePublicationFileService;
    private readonly IKindleExtendedStorageManager _kindleExtendedStorageManager;

    public KindlePublicationTransferService(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        _kindleDevice = container.Resolve<IKindleDevice>();
        _kindlePublicationFileService = container.Resolve<IKindlePublicationFileService>();
        _kindleExtendedStorageManager = container.Resolve<IKindleExtendedStorageManager>();
    }

    public void CopyContentToDevice(IReadOnlyCollection<long> publicationRemoteIds)
    {
        if (publicationRemoteIds == null) throw new ArgumentNullException(nameof(publicationRemoteIds));

        // Started is published before the empty check, so an empty request still produces a
        // started and finished pair through the finally block.
        KindleSyncEvents.ContentCopyStarted.Publish();

        try
        {
            if (publicationRemoteIds.IsEmpty())
            {
                return;
            }

            Option<string> rootPathOption = GetKindleRootPath();
            // A missing root path or serial number throws InvalidOperationException, which the
            // catch below logs and rethrows.
            rootPathOption.Match(
                rootPath =>
                {
                    Option<KindleDeviceSerialNumber> serialNumberOption = GetKindleDeviceSerialNumber();
                    serialNumberOption.Match(
                        serialNumber => StorePublicationsOnDevice(rootPath, serialNumber, publicationRemoteIds),
                        () => throw new InvalidOperationException(
                            $"Kindle device serial number is not set"));
                },
                () => throw new InvalidOperationException("Kindle device root path is not set"));
        }
        catch (Exception ex)
        {
            this.LogDebug($"{nameof(CopyContentToDevice)} exception: {ex}");
            throw;
        }
        finally
        {
            KindleSyncEvents.ContentCopyFinished.Publish();
        }
    }

    private Option<string> GetKindleRootPath()
        => _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
            repository => repository.KindleConfig.DeviceRootPath);
    
    private Option<KindleDeviceSerialNumber> GetKindleDeviceSerialNumber()
    {
        var serialNumberStr =
            _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
                repository => repository.KindleConfig.SerialNumber);
        
        // KindleDeviceSerialNumber.Create runs only when a serial number string is stored.
        return serialNumberStr
            .Map(KindleDeviceSerialNumber.Create);
    }

    private void StorePublicationsOnDevice(string rootPath, KindleDeviceSerialNumber kindleDeviceSerialNumber, IReadOnlyCollection<long> publicationRemoteIds)
    {
        _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
        {
            var localDownloadedPublications = repository.GetAllDownloadedPublications().ToList();
            // The inner join keeps only requested ids that match a downloaded local publication.
            // Unknown ids are dropped without notice, and an id repeated in the request yields
            // that publication twice.
            var publicationsToStore = localDownloadedPublications.Join(
                publicationRemoteIds,
                publication => publication.RemoteId,
                remoteId => remoteId,
                (publication, remoteId) => publication).ToList();

            for (var i = 0; i < publicationsToStore.Count; i++)
            {
                // Progress is published before each item, so with 4 items it reads 0, 25, 50 and
                // 75. No 100 is published here; the finished event marks completion.
                KindleSyncEvents.ContentCopyProgress.Publish((int)(100.0 * i / publicationsToStore.Count));
                IKindlePublication publicationToStore = publicationsToStore[i];

                Option<string> mobiPathOption = _kindlePublicationFileService.GetPublicationFileAbsolutePath(
                    publicationToStore,
                    kindleDeviceSerialNumber);
                // A publication without a resolvable file path is logged and skipped, and the loop
                // continues.
                mobiPathOption.Match(
                    mobiPath => StorePublicationOnDevice(publicationToStore, mobiPath, rootPath),
                    () => this.LogDebug($"{nameof(CopyContentToDevice)} cannot get mobi file path for " +
                                        $"id={publicationToStore.RemoteId} ({publicationToStore.Title})"));
            }
        });
    }

    /// <summary>
    /// A failure for one publication is reported and announced with an error event but not
    /// rethrown, so the remaining publications are still copied.
    /// </summary>
    private void StorePublicationOnDevice(IKindlePublication publication, string mobiFilePath, string deviceRootPath)
    {
        this.LogDebug($"{nameof(StorePublicationOnDevice)} {nameof(publication.RemoteId)}={publication.RemoteId}");
        try
        {
            string azwFileName = publication.GetDeviceAzwFileName();

            using (Stream sourceMobi = _kindleExtendedStorageManager.OpenFileRead(mobiFilePath))
            {
                _kindleDevice.StorePublication(deviceRootPath, azwFileName, sourceMobi);
                // The transfer date is written only after StorePublication returns, while the
                // source stream is still open. A failed store leaves the date unchanged.
                _kindleRealmFactory.UseRepository<IKindlePublicationTransferRepository>(repository =>
                    repository.UpdateLastTransferDate(publication.RemoteId, DateTimeOffset.Now));
            }
        }
        catch (Exception ex)
        {
            KindleSyncEvents.ContentCopyError.Publish(publication.RemoteId, publication.Title);
            
            this.LogReport(
                new KindlePublicationTransferException(
                    "StorePublicationOnDevice error",
                    ex),
                $"{nameof(mobiFilePath)}: {mobiFilePath}; {nameof(deviceRootPath)}: {deviceRootPath}");
        }
    }

    public void DeleteContentFromDevice(IReadOnlyCollection<long> publicationRemoteIds)
    {
        if (publicationRemoteIds == null) throw new ArgumentNullException(nameof(publicationRemoteIds));

        KindleSyncEvents.ContentDeleteStarted.Publish();
        
        try
        {
            if (publicationRemoteIds.IsEmpty())
            {
                return;
            }
            // Unlike copying, a missing root path here is only logged, not thrown.
            GetKindleRootPath().Match(
                rootPath => _kindleDevice.DeleteRalmetraPublications(rootPath, publicationRemoteIds),
                () => this.LogDebug($"{nameof(DeleteContentFromDevice)} cannot get device root path")
            );
        }
        finally
        {
            KindleSyncEvents.ContentDeleteFinished.Publish();
        }
    }
}
