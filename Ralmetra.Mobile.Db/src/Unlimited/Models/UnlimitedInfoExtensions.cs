/*
 * Extension methods on IUnlimitedInfo that derive subscription answers from its device limits,
 * error code, state and local expiration time. The time checks compare the Ticks of
 * LocalExpirationTime with those of DateTimeOffset.UtcNow. They allow a grace window of
 * MaxTimeWithoutSync (5 days) after expiry. IsLocalTimeTempered resolves the settings reader from
 * the IoC container, so it needs that container to be set up first.
 */
using System;
using System.Linq;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Mobile.Common.Data;

// ReSharper disable once CheckNamespace

namespace Ralmetra.Mobile.Db.Unlimited.Models
{
    public static class UnlimitedInfoExtensions
    {
        // W przypadku subskrypcji liczba urządzeń cennikowa jest mniejsza od rzeczywistej
        // poniżej sprawdzamy, czy możemy jeszcze pozwolić na rejestrację nowego urządzenia
        // w przypadku trilogii - sprawdzamy czy subskrypcja obejmuje dane urządzenie
        public static bool ShouldUpgradeSubscription(this IUnlimitedInfo unlimitedInfo, DeviceKind kind)
        {
            // Phone, tablet and e-ink kinds need an upgrade once their limit is zero or below; the
            // hybrid kind never does; any other kind throws.
            switch (kind)
            {
                case DeviceKind.Phone:
                    return unlimitedInfo.MaxPhoneCount <= 0;
                case DeviceKind.Tablet:
                    return unlimitedInfo.MaxTabletCount <= 0;
                case DeviceKind.EInk:
                    return unlimitedInfo.MaxEinkCount <= 0;
                case DeviceKind.HybridPhoneTablet:
                    //Subskrypcja na czytnik obejmuje inne urządzenia 
                    //ze wszystkimi wersjami systemów operacyjnych
                    return false;
                default:
                    throw new Exception($"not supported device count {kind}");
            }
        }

        public static bool HasError(this IUnlimitedInfo unlimitedInfo)
        {
            return unlimitedInfo.ErrorCode != Core.Comm.Packets.Responses.Unlimited.UnlimitedError.None;
        }

        /// <summary>
        /// Still valid at the exact expiration tick, because the comparison uses &lt;=.
        /// </summary>
        public static bool IsSubscriptionValid(this IUnlimitedInfo unlimitedInfo)
        {
            var now = DateTimeOffset.UtcNow;

            return now.Ticks <= unlimitedInfo.LocalExpirationTime.Ticks;
        }

        /// <summary>
        /// Counts whole calendar days between the two dates. For example, expiry on the 20th seen
        /// on the 17th gives 3. The time of day is ignored, and the result is negative after
        /// expiry.
        /// </summary>
        public static int DaysLeftInSubscription(this IUnlimitedInfo unlimitedInfo)
        {
            var localExpirationDate = unlimitedInfo.LocalExpirationTime.Date;
            var localDate = DateTimeOffset.Now.Date;
            var calculatedDateTime = localExpirationDate.Subtract(localDate).TotalDays;

            return (int)calculatedDateTime;
        }

        public static string SubscriptionName(this IUnlimitedInfo unlimitedInfo)
        {
            return unlimitedInfo.PacketName.ValueOr(string.Empty);
        }

        public static readonly TimeSpan MaxTimeWithoutSync = TimeSpan.FromDays(5);

        /// <summary>
        /// True only inside the grace window: after expiry but less than 5 days past it. For
        /// example, expiry 2 days ago gives true, 6 days ago gives false, and a subscription not
        /// yet expired gives false.
        /// </summary>
        public static bool IsSubscriptionValidWithoutSync(this IUnlimitedInfo unlimitedInfo)
        {
            var now = DateTimeOffset.UtcNow;

            //if not in sync, check the time
            if (unlimitedInfo.LocalExpirationTime.Ticks < now.Ticks)
            {
                return now.Subtract(MaxTimeWithoutSync).Ticks < unlimitedInfo.LocalExpirationTime.Ticks;
            }

            return false;
        }

        /// <summary>
        /// True once expiry lies 5 days or more in the past, the point where
        /// IsSubscriptionValidWithoutSync turns false.
        /// </summary>
        public static bool IsSubscriptionTimeExceeded(this IUnlimitedInfo unlimitedInfo)
        {
            var now = DateTimeOffset.UtcNow;
            return unlimitedInfo.LocalExpirationTime.Ticks <= now.Subtract(MaxTimeWithoutSync).Ticks;
        }

        /// <summary>
        /// Reports the clock as set back when the current UTC ticks are not past the stored
        /// LocalTimestampUtc. When a last-run time is saved, it also does so when they are not past
        /// that time.
        /// </summary>
        public static bool IsLocalTimeTempered(this IUnlimitedInfo unlimitedInfo)
        {
            var nowUtc = DateTimeOffset.UtcNow;
            var settingsReader = IoC.IoCContainer.Instance.Resolve<Settings.ISettingsReader>();
            var lastRunTimestampUtcOption = settingsReader.GetSettings(x =>x.LastRunUtc); 
            
            return lastRunTimestampUtcOption.Match(
                lastRunLocal => nowUtc.Ticks <= unlimitedInfo.LocalTimestampUtc.Ticks || nowUtc.Ticks <= lastRunLocal.Ticks,
                () => nowUtc.Ticks <= unlimitedInfo.LocalTimestampUtc.Ticks
            );
        }

        /// <summary>
        /// Time left including the grace window. For example, expiry 1 day ago gives -1 + 5 = 4
        /// days; the result turns negative once the window has passed.
        /// </summary>
        public static TimeSpan RestrictedAccessPeriod(this IUnlimitedInfo unlimitedInfo)
        {
            return unlimitedInfo.LocalExpirationTime.Subtract(DateTimeOffset.Now).Add(MaxTimeWithoutSync);
        }

        /// <summary>
        /// Mimo stanu premium, który oznacza posiadanie subskrypcji ulimited, sprzedawca pozwala na ponowne kupienie innej subskrypcji.
        /// Jeżeli stan premium i został aktywowany, czyli użytkownik miał aktywną subskrypcję, to kolejna musi być inna, stąd warunek.
        /// </summary>
        public static bool IsTrialEligible(this IUnlimitedInfo unlimitedInfo, bool isActivated)
        {
            // Eligible when not activated; once activated, only in the Disabled state.
            return !isActivated || unlimitedInfo.State == Core.Comm.Packets.Responses.Unlimited.UnlimitedState.Disabled;
        }
        
        /// <summary>
        /// Requires IsLibrary together with Library or All access; null info throws before either
        /// is read.
        /// </summary>
        public static bool CanReadLibraryUnlimited(this IUnlimitedInfo unlimitedInfo)
        {
            if(unlimitedInfo == null)
                throw new ArgumentNullException(nameof(unlimitedInfo));

            var unlimitedAccess = unlimitedInfo.GetUnlimitedAccess();
            return unlimitedInfo.IsLibrary && (unlimitedAccess is UnlimitedAccess.Library || unlimitedAccess is UnlimitedAccess.All);
        }
    }
}
