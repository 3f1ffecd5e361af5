using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Optional;
using Prism.Navigation;
using Ralmetra.Controls;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.SignIn;

/// <summary>
/// What the login and the registration form share: busy while the user manager signs in or out,
/// the error of a failed attempt shown in the form, sign-in with an external provider, and the
/// sign-in data both forms send.
/// </summary>
public abstract class SignInFormViewModel : ViewModelBase, IParallaxScreen, IDisposable
{
    private readonly IAppNavigationService _navigationService;
    private readonly CompositeDisposable _subscriptions = new();

    private bool _inProgress;

    /// <param name="results">The user manager's outcomes this form shows.</param>
    protected SignInFormViewModel(IContainer container, Func<IUserManager, IObservable<Option<SignInData, SingInError>>> results)
    {
        if (container is null) throw new ArgumentNullException(nameof(container));

        UserManager = container.Resolve<IUserManager>();
        _navigationService = container.Resolve<IAppNavigationService>();
        SignInData = new SignInData(Constants.Views.AppLoginView);

        UserManager.OperationInProgress
            .ObserveOnUI()
            .Subscribe(inProgress => InProgress = inProgress)
            .DisposeWith(_subscriptions);
        results(UserManager)
            .ObserveOnUI()
            .Subscribe(result => result.MatchNone(error => ShowError(ErrorText(error))))
            .DisposeWith(_subscriptions);
    }

    protected IUserManager UserManager { get; }

    public bool InProgress
    {
        get => _inProgress;
        set => SetProperty(ref _inProgress, value);
    }

    public SignInData SignInData { get; set; }

    public void OnAppear()
    {
    }

    public void OnDisappear()
    {
    }

    /// <summary>
    /// The resolver and the core service refuse unknown accounts and wrong passwords alike; a
    /// protocol error whose code's message the app has a text for (e.g. a login taken) shows that
    /// text (the exception's Message carries the request id too).
    /// </summary>
    internal static string ErrorText(SingInError error) => error.ErrorCode switch
    {
        SingInError.SingInErrorCode.NoNetworkAvailable => StringResources.err_network,
        SingInError.SingInErrorCode.AlreadyInProgress => StringResources.LoginInProgress,
        SingInError.SingInErrorCode.IncorrectCountryConfig => StringResources.CountryChangeResolveCommonError,
        SingInError.SingInErrorCode.ProtocolError => error.ProtocolException
            .Map(e => Localize.Instance.GetProtocolExceptionMessage(ProtocolException.GetMessageFromErrorCode(e.ErrorCode), StringResources.LoginInvalidErrorOrPassword, out _))
            .ValueOr(StringResources.LoginInvalidErrorOrPassword),
        _ => StringResources.LoginInvalidErrorOrPassword
    };

    /// <summary>
    /// Shows why the last attempt failed.
    /// </summary>
    protected abstract void ShowError(string text);

    /// <summary>
    /// External providers sign in on the operator login page, which reads the provider from
    /// "SignInOption".
    /// </summary>
    protected void SignInWith(SignInOption option)
    {
        var parameters = new NavigationParameters { { Constants.NavigationParams.SignInOption, option } };
        _navigationService.NavigateTo(Constants.Views.OperatorLoginView, parameters)
            .RunInUIObserveOnUI()
            .Subscribe();
    }

    public virtual void Dispose() => _subscriptions.Dispose();
}
