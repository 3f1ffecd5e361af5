/*
 * Offers two fixed sign-in options and, when one is picked through SignInCommand, navigates to the
 * operator login view with that option's Option value. Appearing publishes a sign-in event and an
 * analytics event, and disappearing does nothing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Ralmetra.Controls;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Navigation;
using Ralmetra.Utils;
using Ralmetra.ViewModels;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.SignIn;

public class OperatorChooseViewModel : ViewModelBase, IOperatorChooseViewModel, IParallaxScreen
{
    private readonly IAppNavigationService _navigationService;

    public System.Collections.IEnumerable SignInOptions { get; } = new List<SignInOptionModel>()
    {
        SignInOptionModel.Play,
        SignInOptionModel.TalvoZo
    };

    public System.Windows.Input.ICommand SignInCommand { get; }

    public OperatorChooseViewModel(IAppNavigationService navigationService)
    {
        // A null service is rejected at construction rather than failing later on the first
        // sign-in.
        _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));

        SignInCommand = new DelegateCommand<SignInOptionModel>(SignIn);
    }

    private void SignIn(SignInOptionModel signInOptionModel)
    {
        // Only the model's Option value is passed, under the "SignInOption" key.
        var navigationParams = new NavigationParameters()
        {
            { "SignInOption", signInOptionModel.Option }
        };

        // The navigation result is subscribed with no handlers, so nothing here reacts to its
        // completion.
        _navigationService.NavigateTo(Constants.Views.OperatorLoginView, navigationParams)
            .RunInUIObserveOnUI()
            .Subscribe();
    }

    public void OnAppear()
    {
        AppLoginEvents.OperatorChooseAppeared.Publish();
        AnalyticsEvents.OperatorChooseViewOpened.Publish();
    }

    public void OnDisappear()
    {
    }
}
