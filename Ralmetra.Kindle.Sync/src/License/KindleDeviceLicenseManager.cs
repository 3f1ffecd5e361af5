/*
 * Computes one license expiration date and passes it to the Kindle device for the publications on
 * it. UpdateLicense takes the earlier of two dates: the user's Unlimited expiration, read through
 * the realm factory's repository, and a sync cap of one month plus five days from the current UTC
 * time. Both collaborators are resolved from the container when the object is constructed.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Kindle.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.License
{
    public class KindleDeviceLicenseManager : IKindleDeviceLicenseManager
    {
        /// <summary>
        /// Grace days added to the sync cap, and added to the local expiration time when the
        /// subscription is terminated.
        /// </summary>
        const int ExtraPeriodWithoutSync = 5;

        /// <summary>
        /// Returned when the user cannot read Unlimited content. Because it lies far before any
        /// sync cap, it becomes the date sent to the device.
        /// </summary>
        static readonly DateTimeOffset MinimumExpirationDate = new DateTimeOffset(new DateTime(2005, 1, 1));
        readonly IKindleRealmFactory _kindleRealmFactory;
        readonly IKindleDevice _kindleDevice;

        public KindleDeviceLicenseManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindleDevice = container.Resolve<IKindleDevice>();
        }

        public void UpdateLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice)
        {
            if (publicationsOnDevice == null)
            {
                throw new ArgumentNullException(nameof(publicationsOnDevice));
            }

            // An empty list returns before any repository read or device call.
            if (publicationsOnDevice.IsEmpty())
            {
                return;
            }

            DateTimeOffset userExpirationDate = GetExpirationDateForUser();
            DateTimeOffset syncExpirationDate = GetMaxExpirationDateForSync();
            // Takes the earlier date. For example, a user expiry three months ahead against a cap
            // of now plus one month and five days yields the cap.
            var expirationDate = userExpirationDate > syncExpirationDate
                ? syncExpirationDate
                : userExpirationDate;

            _kindleDevice.UpdatePublicationsLicense(publicationsOnDevice, expirationDate);
        }

        DateTimeOffset GetExpirationDateForUser()
        {
            return _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository, DateTimeOffset>(repo =>
            {
                IKindleUnlimitedInfo unlimitedInfo = repo.GetCurrent();
                var additionalPeriod = TimeSpan.FromDays(ExtraPeriodWithoutSync);

                if (!unlimitedInfo.CanReadUnlimited())
                {
                    return MinimumExpirationDate;
                }

                // A terminated subscription gets five extra days after LocalExpirationTime. Every
                // other state uses LocalExpirationTime unchanged.
                return unlimitedInfo.State != UnlimitedState.TERMINATED
                    ? unlimitedInfo.LocalExpirationTime
                    : unlimitedInfo.LocalExpirationTime.Add(additionalPeriod);
            });
        }

        /// <summary>
        /// Example: if called on the 10th of a month, this gives the 15th of the following month,
        /// at the same UTC time of day.
        /// </summary>
        static DateTimeOffset GetMaxExpirationDateForSync()
        {
            return DateTimeOffset.UtcNow
                .AddMonths(1)
                .AddDays(ExtraPeriodWithoutSync);
        }
    }
}
