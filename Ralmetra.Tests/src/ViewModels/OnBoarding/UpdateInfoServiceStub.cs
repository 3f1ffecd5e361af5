/*
 * Subclass of UpdateInfoService whose onboarding version range is fixed by the constructor
 * arguments, while storage and app info still come from the injected services.
 */
using Ralmetra.Mobile.Common.App;
using Ralmetra.ViewModels.OnBoarding;

namespace Ralmetra.Tests.ViewModels.OnBoarding
{
    public class UpdateInfoServiceStub : UpdateInfoService
    {
        private readonly int _fromVersion;
        private readonly int _toVersion;

        public UpdateInfoServiceStub(int fromVersion, int toVersion, IAppInfoStorage appInfoStorage, IAppInfoService appInfoService) : base(appInfoStorage, appInfoService)
        {
            _fromVersion = fromVersion;
            _toVersion = toVersion;
        }

        /// <summary>
        /// Returns the constructor value instead of whatever the base class would compute.
        /// </summary>
        protected override int OnBoardingFromVersionNumber()
        {
            return _fromVersion;
        }

        protected override int OnBoardingToVersionNumber()
        {
            return _toVersion;
        }
    }
}
