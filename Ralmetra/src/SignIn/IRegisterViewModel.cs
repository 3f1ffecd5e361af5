/*
 * Declares the disposable sign-up screen. User name, email and password fields each have read-only
 * error text and an error flag. Commands cover signing up, signing up with an external account and
 * opening the regulations, and browser actions go out as a stream. SignInData is settable, as on
 * ILoginViewModel.
 */
using System;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Browser;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.SignIn
{
    public interface IRegisterViewModel: IParallaxScreen, IDisposable
    {
        bool InProgress { get; set; }
        string UserName { get; set; }
        string UserNameErrorText { get; }
        bool UserNameHasError { get; }
        string EmailAddress { get; set; }
        string EmailErrorText { get; }
        bool EmailHasError { get; }
        string Password { get; set; }
        string PasswordErrorText { get; }
        bool PasswordHasError { get; }
        ICommand SignUpCommand { get; }
        ICommand SignUpWithFacebookCommand { get; }
        ICommand OpenRegulationsCommand { get; }
        IObservable<BrowserAction> BrowserActionRequestStream { get; }
        SignInData SignInData { get; set; }
    }
}
