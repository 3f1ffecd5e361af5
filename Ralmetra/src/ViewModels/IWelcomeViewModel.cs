/*
 * Declares the welcome flow, which pages through onboarding screens with back and next commands.
 * It exposes the current screen number, the action title, whether onboarding and the back button
 * show, and an init flag.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Ralmetra.ViewModels.OnBoarding;

namespace Ralmetra.ViewModels
{
    public interface IWelcomeViewModel
    {
        ICommand GoBackCommand { get; }
        ICommand GoNextCommand { get; }
        int CurrentScreenNumber { get; }
        IEnumerable<OnBoardingScreen> OnBoardingScreens { get; }
        bool ShowOnBoarding { get; }
        string ActionTitle { get; }
        bool ShowBackButton { get; }
        bool InitInProgress { get; }
    }
}
