/*
 * Returns the shelf publications whose device status matches one of the statuses switched on in a
 * filter value. Each flag is read once before filtering. The result is a deferred LINQ filter over
 * what the repository returns, so the status checks run only when the caller enumerates it.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Domain.KindlePublications;
public class KindlePublicationAvailabilityService : IKindlePublicationAvailabilityService
{
    public IEnumerable<IKindlePublication> AvailablePublications(IKindlePublicationRepository repository, KindleShelfFilterKind activeFilters)
    {
        if (repository == null)
        {
            throw new ArgumentNullException(nameof(repository));
        }


        // A publication passes when its status matches any one of the set flags. For example, with
        // New and InPreparing set, both New and InPreparing publications pass, and LoadedOnDevice
        // ones do not.
        var isNew = activeFilters.HasFlag(KindleShelfFilterKind.New);
        var loadedOnDevice = activeFilters.HasFlag(KindleShelfFilterKind.LoadedOnDevice);
        var removedFromDevice = activeFilters.HasFlag(KindleShelfFilterKind.RemovedFromDevice);
        var inPreparing = activeFilters.HasFlag(KindleShelfFilterKind.InPreparing);


        return repository.GetAllShelvePublications().Where(publication =>
        {
            if (isNew && publication.DeviceStatus == KindleDevicePublicationStatus.New)
            {
                return true;
            }

            if (loadedOnDevice && publication.DeviceStatus == KindleDevicePublicationStatus.LoadedOnDevice)
            {
                return true;
            }

            if (removedFromDevice && publication.DeviceStatus == KindleDevicePublicationStatus.RemovedFromDevice)
            {
                return true;
            }

            if (inPreparing && publication.DeviceStatus == KindleDevicePublicationStatus.InPreparing)
            {
                return true;
            }

            return false;
        });
    }
}
