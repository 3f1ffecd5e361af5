using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Unlimited.Models;
using Optional;

namespace Ralmetra.Kindle.Db.Extensions
{
    public static class KindleUnlimitedInfoExtensions
    {
        public static readonly TimeSpan MaxTimeWithoutSync = TimeSpan.FromDays(5);

        /// <summary>
        /// The access the stored plan gives, checked as the desktop program checks its own record: no plan,
        /// or a plan without a Kindle, gives none; a clock set back (before the stored record or the last run)
        /// asks for a sync; an expired plan reads on for MaxTimeWithoutSync, then asks for a sync.
        /// Plans paid through Apple get no read-only or sync grace.
        /// </summary>
        public static KindleUnlimitedAccess GetUnlimitedAccess(this IKindleUnlimitedInfo info, Option<DateTimeOffset> lastRunDate)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            var access = GetAccess(info, lastRunDate);
            if (info.TransferMethod.Exists(x => x == "apple") &&
                (access == KindleUnlimitedAccess.ReadOnly || access == KindleUnlimitedAccess.NeedSync))
            {
                return KindleUnlimitedAccess.None;
            }

            return access;
        }

        private static KindleUnlimitedAccess GetAccess(IKindleUnlimitedInfo info, Option<DateTimeOffset> lastRunDate)
        {
            if (info.State == UnlimitedState.NEW_USER)
            {
                return KindleUnlimitedAccess.None;
            }

            var nowUtc = DateTimeOffset.UtcNow;
            if (info.LocalExpirationTime < nowUtc)
            {
                return nowUtc < info.LocalExpirationTime.Add(MaxTimeWithoutSync)
                    ? KindleUnlimitedAccess.ReadOnly
                    : KindleUnlimitedAccess.NeedSync;
            }

            if (info.LocalTimestampUtc > nowUtc || lastRunDate.Exists(x => x >= nowUtc))
            {
                return KindleUnlimitedAccess.NeedSync;
            }

            return info.MaxKindleCount == 0 ? KindleUnlimitedAccess.None : KindleUnlimitedAccess.Full;
        }
    }
}
