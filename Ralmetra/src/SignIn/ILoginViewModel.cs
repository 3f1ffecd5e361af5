/*
 * Declares the disposable sign-in screen. It has login and password fields, each paired with an
 * error flag and settable error text, and a list of external sign-in options. Commands cover
 * signing in, choosing an operator, password recovery and switching to sign-up. Navigation to
 * sign-up and browser actions leave through observable streams. SetCanSignInWithExternalAccount
 * takes a flag from outside.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using Ralmetra.Controls;
using Ralmetra.Mobile.Sync;
using Ralmetra.Browser;
using System.Windows.Input;

namespace Ralmetra.SignIn
{
    public interface ILoginViewModel : IParallaxScreen, IDisposable
    {
        bool InProgress { get; set; }
        string Login { get; set; }
        bool HasLoginError { get; }
        string LoginErrorText { get; set; }
        string Password { get; set; }
        bool HasPasswordError { get; }
        string PasswordErrorText { get; set; }
        ObservableCollection<SignInOptionModel> SignInOptions { get; }
        bool CanShowExternalLogin { get; }
        ICommand NavigateToSignUpViewCommand { get; }
        ICommand SignInCommand { get; }
        ICommand OperatorChooseCommand { get; }
        ICommand ForgotPasswordCommand { get; }
        ICommand SingInOptionSelectedCommand { get; }
        IObservable<Unit> NavigateToSignUpRequestStream { get; }
        IObservable<BrowserAction> BrowserActionRequestStream { get; }
        SignInData SignInData { get; set; }
        void SetCanSignInWithExternalAccount(bool state);
    }
}
