/*
 * Declares sign-in options and the screen for choosing one. SignInOptions is a non-generic
 * IEnumerable, so consumers receive its items as object.
 */
using System.Collections;
using System.Windows.Input;
using Ralmetra.Controls;

namespace Ralmetra.SignIn
{
    public enum SignInOption
    {
        Facebook,
        TalvoZo,
        Polkomtel,
        Play
    }
    public interface IOperatorChooseViewModel : IParallaxScreen
    {
        IEnumerable SignInOptions { get; }
        ICommand SignInCommand { get; }
    }
}
