/*
 * Declares the sign-in host screen and the enum of its two screens. It holds the login,
 * registration and operator view models and exposes the current index, load state, and whether
 * navigation is allowed.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.SignIn
{
    public enum AppLoginScreen
    {
        Login,
        Registration
    }
    public interface IAppLoginViewModel : INotifyPropertyChanged
    {
        ICommand GoBackCommand { get; }
        bool IsLoginActive { get; }
        int CurrentIndex { get; }
        bool CanNavigate { get; }
        ILoginViewModel LoginViewModel { get; }
        IRegisterViewModel RegisterViewModel { get; }
        IOperatorChooseViewModel OperatorChooseViewModel { get; }
        bool IsLoaded { get; }
        bool HasNavigatedFromSignIn { get; }
    }
}
