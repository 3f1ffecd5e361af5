/*
 * Declares whether post-update onboarding should appear and which screens it shows.
 */
using System.Collections.Generic;

namespace Ralmetra.ViewModels.OnBoarding
{
    public interface IUpdateInfoService
    {
        IEnumerable<OnBoardingScreen> ProvideUpdateInfo();
        bool ShouldShowVersionOnBoarding();
    }
}
