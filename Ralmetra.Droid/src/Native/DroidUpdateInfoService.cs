/*
 * Android settings for the base UpdateInfoService: on an update it passes the previous and current
 * version numbers to TimeStatsMigrationHandler.ShouldFixMigratedTimeStats, and it supplies the two
 * version bounds the base class uses for onboarding.
 */
using Ralmetra.Handlers.Migration;
using Ralmetra.Mobile.Common.App;
using Ralmetra.ViewModels.OnBoarding;

namespace Ralmetra.Droid.Native
{
    internal class DroidUpdateInfoService : UpdateInfoService
    {
        private const int FromVersion = 3210107;
        private const int ToVersion = 3220000;

        public DroidUpdateInfoService(IAppInfoStorage appInfoStorage, IAppInfoService appInfoService)
            : base(appInfoStorage, appInfoService)
        {
        }

        protected override void OnProvideUpdateInfo(int lastVersion, int currentVersion)
        {
            TimeStatsMigrationHandler.ShouldFixMigratedTimeStats(lastVersion, currentVersion);
        }

        protected override int OnBoardingFromVersionNumber() => FromVersion;

        protected override int OnBoardingToVersionNumber() => ToVersion;
    }
}
