/*
 * Disposable host for the legal-info area. It exposes the active view kind, a title, an animation
 * flag and child view models for legal info, the browser and account deletion. It also has
 * back-navigation and appear-animation-end commands.
 */
using System.Reactive;
using System.Windows.Input;

namespace Ralmetra.MainMenu.LegalInfo
{
    public interface IAppLegalInfoViewModel : IDisposable
    {
        ICommand NavigateBackCommand { get; }
        AppLegalInfoViewModel.ViewKind ActiveView { get; }
        string Title { get; }
        bool IsAnimationEnabled { get; }
        ILegalInfoViewModel LegalInfoViewModel { get; }
        Browser.IBrowserActionViewModel BrowserViewModel { get; }
        IDeleteAccountViewModel DeleteAccountViewModel { get; }
        ICommand AppearAnimationEndCommand { get; }
    }
}
