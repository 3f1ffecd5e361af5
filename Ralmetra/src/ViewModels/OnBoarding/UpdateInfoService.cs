using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Localization;
using Optional;

namespace Ralmetra.ViewModels.OnBoarding
{
    /// <summary>
    /// Decides whether this update brings onboarding slides: only when the app is updated from a
    /// version below the platform's onboarding range into that range (both ends included). Every
    /// call to ProvideUpdateInfo stores the running version, so the next start compares against it.
    /// </summary>
    public abstract class UpdateInfoService : IUpdateInfoService
    {
        private readonly IAppInfoStorage _appInfoStorage;
        private readonly IAppInfoService _appInfoService;

        protected UpdateInfoService(IAppInfoStorage appInfoStorage, IAppInfoService appInfoService)
        {
            _appInfoStorage = appInfoStorage ?? throw new ArgumentNullException(nameof(appInfoStorage));
            _appInfoService = appInfoService ?? throw new ArgumentNullException(nameof(appInfoService));
        }

        /// <summary>
        /// First version code (included) whose update shows the slides.
        /// </summary>
        protected abstract int OnBoardingFromVersionNumber();

        /// <summary>
        /// Last version code (included) whose update shows the slides.
        /// </summary>
        protected abstract int OnBoardingToVersionNumber();

        /// <summary>
        /// Runs on every start after an update (last stored version below the running one), before
        /// the running version is stored.
        /// </summary>
        protected virtual void OnProvideUpdateInfo(int lastVersion, int currentVersion)
        {
        }

        public IEnumerable<OnBoardingScreen> ProvideUpdateInfo()
        {
            var shouldShow = ShouldShowVersionOnBoarding();
            var currentVersion = _appInfoService.VersionCode;
            _appInfoStorage.AppLastVersion()
                .Filter(lastVersion => lastVersion < currentVersion)
                .MatchSome(lastVersion => OnProvideUpdateInfo(lastVersion, currentVersion));
            _appInfoStorage.StoreCurrentAppVersion();

            return shouldShow ? UpdateScreens().ToList() : Enumerable.Empty<OnBoardingScreen>();
        }

        public bool ShouldShowVersionOnBoarding()
        {
            var from = OnBoardingFromVersionNumber();
            var to = OnBoardingToVersionNumber();
            if (from > to)
            {
                throw new ArgumentException($"onboarding range from {from} is above its end {to}");
            }

            var currentVersion = _appInfoService.VersionCode;

            // No stored version means a first installation, which gets the welcome, not the update slides.
            return _appInfoStorage.AppLastVersion()
                .Map(lastVersion => lastVersion < currentVersion
                                    && lastVersion < from
                                    && currentVersion >= from
                                    && currentVersion <= to)
                .ValueOr(false);
        }

        /// <summary>
        /// The update's slide: it names the version the app was updated to.
        /// </summary>
        private IEnumerable<OnBoardingScreen> UpdateScreens()
        {
            yield return new OnBoardingScreen(null, StringResources.Update,
                string.Format(StringResources.SettingsAppVersion, _appInfoService.VersionName));
        }
    }
}
