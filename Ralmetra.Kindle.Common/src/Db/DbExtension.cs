/*
 * Applies a server subscription response to the logged-in user's Unlimited record and later
 * derives an access level from that record. ProcessUnlimitedUpdateAsync copies and clamps the
 * response fields under a lock on the database object and then saves. GetUnlimitedAccess checks
 * the record against the HMAC key and compares stored times with the local clock to spot a clock
 * moved backwards. Both methods must receive an IDbSecurity that returns the same key, or
 * validation fails and active states read as NeedSync.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Newtonsoft.Json;
using Optional;

namespace Ralmetra.Kindle.Common.Db
{
    public static class DbExtension
    {
        private const string Tag = nameof(DbExtension);

        /// <summary>
        /// Grace window after local expiration in which an ACTIVE_GRACE record still allows
        /// reading.
        /// </summary>
        private static readonly TimeSpan MAX_TIME_WITHOUT_SYNC = TimeSpan.FromDays(5);
        /// <summary>
        /// Floor for the date returned by GetUnlimitedAccessExpirationDate.
        /// </summary>
        private static readonly DateTime MINIMUM_EXPIRATION_DATE = new DateTime(2005, 1, 1);

        public static async Task ProcessUnlimitedUpdateAsync(this IKindleDatabase db, IDbSecurity security, AbstractUnlimitedResponse resp)
        {
            if (db == null) throw new ArgumentNullException(nameof(db));
            if (resp == null) throw new ArgumentNullException(nameof(resp));
            if (security == null) throw new ArgumentNullException(nameof(security));
            if (db.User == null) throw new InvalidOperationException("no user is logged in");

            Tag.LogTrace("Updating unlimited info");
            if (AppConstants.EnableDebugLog)
            {
                Tag.LogDebug(JsonConvert.SerializeObject(resp));
            }

            // The key is fetched before taking the database lock, so serial providers never run
            // while the lock is held.
            var key = security.GetUnlimitedHmacKey();
            lock (db)
            {
                var orig = db.User?.Unlimited;
                // A change of state starts a fresh record, so values left from the previous state
                // are not carried over, such as download counters the response omits.
                if (orig == null || orig.State != resp.State)
                {
                    orig = new Unlimited(key);
                }

                // Rebinds an existing record to the current key, so a later IsValid check uses the
                // same key.
                orig.EnsureHmacKey(key);
                orig.ErrorCode = resp.ErrorCode;
                // GetUnlimitedAccess treats this timestamp being later than the current time as a
                // sign that the clock went back.
                orig.LocalTimestampUtc = DateTime.Now.ToUniversalTime();

                // 3650 days × 86400 s = 315,360,000 s. Larger values are clamped to that and
                // logged, and negative values become 0.
                const long daysLimit = (long)365 * 10;
                const long maxSecondsTillStateExpires = daysLimit * 24 * 60 * 60;

                if (resp.SecondsTillStateExpires > maxSecondsTillStateExpires)
                {
                    Tag.LogWarning($"resp.SecondsTillStateExpires is too large = {resp.SecondsTillStateExpires}");
                    orig.SecondsTillExpiration = maxSecondsTillStateExpires;
                }
                else if (resp.SecondsTillStateExpires < 0)
                    orig.SecondsTillExpiration = 0;
                else
                    orig.SecondsTillExpiration = resp.SecondsTillStateExpires;

                orig.ServerErrorMessage = resp.ServerMessage;
                orig.ServerTimestampUtc = resp.ServerTimestampUtc;
                orig.State = resp.State;
                orig.PacketName = resp.UnlimitedPacketName;
                orig.TransferMethod = resp.UnlimitedTransferMethod;
                orig.MaxEinkCount = resp.MaxAllowedEinks;
                orig.MaxSmartphoneCount = resp.MaxAllowedSmartphones;
                orig.MaxTabletCount = resp.MaxAllowedTablets;
                orig.MaxKindleCount = resp.MaxAllowedKindle;
                orig.RecyclesLeft = resp.UnlimitedRecyclesLeft;
                // Download counters are overwritten only when the response carries them, so a
                // same-state update without them keeps the old values.
                if (resp.MaxAllowedDownloads.HasValue)
                {
                    orig.MaxDownloadsPerMonth = resp.MaxAllowedDownloads;
                }
                if (resp.DownloadsLeft.HasValue)
                {
                    orig.DownloadsLeft = resp.DownloadsLeft;
                }
                // Expired or absent plans always report zero downloads, whatever the response
                // said.
                if (orig.State == UnlimitedState.PLAN_EXPIRED || orig.State == UnlimitedState.NONE)
                {
                    orig.DownloadsLeft = 0;
                    orig.MaxDownloadsPerMonth = 0;
                }

                orig.WordsLeft = resp.WordsLeft;
                orig.PurchaseWordLimit = resp.WordsPurchaseLimit;
                orig.AdditionalPurchaseCount = resp.WordsRefillInCurrentCycle;
                orig.WordsRefillPriceFormatted = resp.WordsRefillPriceFormatted;
                orig.MaxDeviceCount = resp.MaxDeviceCount;
                orig.WordAutoPurchase = resp.CanAutoPurchaseWords;
                orig.CanAccessAudio = resp.HasAudio;
                orig.Save();

                db.User.Unlimited = orig;
                db.App.LastSyncDate = DateTime.Now;
            }

            // Saving happens after the lock is released, because C# does not allow await inside a
            // lock block.
            await db.SaveAsync();
        }
        /// <summary>
        /// Maps the stored record to an access level; states without an explicit case must pass the
        /// key check and the clock checks to get Full access.
        /// </summary>
        public static KindleUnlimitedAccess GetUnlimitedAccess(this IKindleDatabase db, IDbSecurity security)
        {
            if (db == null) throw new ArgumentNullException(nameof(db));
            if (security == null) throw new ArgumentNullException(nameof(security));

            var access = KindleUnlimitedAccess.None;
            var key = security.GetUnlimitedHmacKey();
            lock (db)
            {
                var u = db.User?.Unlimited;
                // No logged-in user or no record means no access.
                if (u == null)
                    return access;

                switch (u.State)
                {
                    // These states and ACTIVE_DOWNLOAD are decided without the key check or any
                    // time check.
                    case UnlimitedState.NONE:
                    case UnlimitedState.MISSING_PHONE:
                    case UnlimitedState.PLAN_EXPIRED:
                        access = KindleUnlimitedAccess.None;
                        break;
                    case UnlimitedState.ACTIVE_DOWNLOAD:
                        access = KindleUnlimitedAccess.DownloadOnly;
                        break;
                    default:
                        var now = DateTime.Now;
                        // A record that fails the key check reads as NeedSync.
                        if (!u.IsValid(key))
                        {
                            Tag.LogWarning("hash check failed for last unlimited record");
                            access = KindleUnlimitedAccess.NeedSync;
                        }
                        else
                        {
                            var nowUtc = now.ToUniversalTime();
                            var expirationDate = u.LocalExpirationTime;
                            // Once the record has expired, ACTIVE_READ keeps ReadOnly and
                            // ACTIVE_GRACE keeps ReadOnly for 5 more days, then NeedSync; every
                            // other state gets None. E.g. expiring at day 10 00:00, a grace record
                            // is ReadOnly on day 13 and NeedSync on day 16.
                            if (expirationDate.Ticks < nowUtc.Ticks)
                            {
                                Tag.LogWarning($"local expiration expired: {expirationDate} < {nowUtc}, state={u.State}");
                                if (u.State != UnlimitedState.ACTIVE_GRACE)
                                {
                                    access = u.State == UnlimitedState.ACTIVE_READ ? KindleUnlimitedAccess.ReadOnly : KindleUnlimitedAccess.None;
                                }
                                else
                                {
                                    access = nowUtc.Ticks < expirationDate.Add(MAX_TIME_WITHOUT_SYNC).Ticks
                                          ? KindleUnlimitedAccess.ReadOnly
                                          : KindleUnlimitedAccess.NeedSync;
                                }
                            }
                            else if (u.LocalTimestampUtc.Ticks > nowUtc.Ticks)
                            {
                                Tag.LogWarning($"last saved unlimited update is from {u.LocalTimestampUtc}, " +
                                                       $"current local time is {nowUtc}");
                                access = KindleUnlimitedAccess.NeedSync;
                            }
                            else if (db.App?.LastRunDate is DateTime lastRunDate && lastRunDate.Ticks >= nowUtc.Ticks)
                            {
                                Tag.LogWarning($"app was previously run on {lastRunDate}, current local time is {nowUtc}");
                                access = KindleUnlimitedAccess.NeedSync;
                            }
                            else if (u.MaxKindleCount == 0)
                            {
                                // Both early returns skip the transfer-method rule below, so a
                                // HIBERNATED record stays ReadOnly even for that method.
                                return KindleUnlimitedAccess.None;
                            }
                            else if (u.State == UnlimitedState.HIBERNATED)
                            {
                                return KindleUnlimitedAccess.ReadOnly;
                            }

                            else
                            {
                                access = KindleUnlimitedAccess.Full;
                            }
                        }

                        break;
                }

                // For this transfer method, ReadOnly and NeedSync become None, while Full and
                // DownloadOnly are kept.
                if (u.TransferMethod == "apple")
                {
                    if (access == KindleUnlimitedAccess.ReadOnly || access == KindleUnlimitedAccess.NeedSync)
                    {
                        access = KindleUnlimitedAccess.None;
                    }
                }
            }

            return access;
        }

        /// <summary>
        /// Returns the local expiration (plus the grace window for ACTIVE_GRACE) only when the
        /// computed access allows reading, and otherwise the floor.
        /// </summary>
        public static DateTime GetUnlimitedAccessExpirationDate(this IKindleDatabase db, IDbSecurity security)
        {
            DateTime result = MINIMUM_EXPIRATION_DATE;

            var u = db.User?.Unlimited;
            if (u != null && db.GetUnlimitedAccess(security).CanReadUnlimited())
            {
                var expiration = u.LocalExpirationTime;
                result = u.State == UnlimitedState.ACTIVE_GRACE
                       ? expiration.Add(MAX_TIME_WITHOUT_SYNC)
                       : expiration;
            }

            // The floor also applies when a computed expiration lies before it.
            if (result < MINIMUM_EXPIRATION_DATE) // жесткое ограничение на минимум
            {
                result = MINIMUM_EXPIRATION_DATE;
            }

            return result;
        }

        /// <summary>
        /// DownloadOnly permits downloading but not reading, ReadOnly the reverse, and NeedSync
        /// neither.
        /// </summary>
        public static bool CanDownloadUnlimited(this KindleUnlimitedAccess a) => a == KindleUnlimitedAccess.Full || a == KindleUnlimitedAccess.DownloadOnly;
        public static bool CanReadUnlimited(this KindleUnlimitedAccess a) => a == KindleUnlimitedAccess.ReadOnly || a == KindleUnlimitedAccess.Full;

        public static string GetUserLoginOrAnonymous(this IKindleDatabase database) => GetUserLogin(database).ValueOr(AppConstants.AnonymousLogin);

        /// <summary>
        /// Yields None when the database or user is null or the login is blank, and
        /// GetUserLoginOrAnonymous then substitutes AppConstants.AnonymousLogin.
        /// </summary>
        private static Option<string> GetUserLogin(IKindleDatabase database)
        {
            return database
                .SomeNotNull()
                .FlatMap(x => x.User.SomeNotNull())
                .Filter(x => !string.IsNullOrWhiteSpace(x.Login))
                .Map(x => x.Login);
        }
    }
}
