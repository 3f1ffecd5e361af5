/*
 * Navigation service over Prism navigation parameters and Mopups popup pages. Each asynchronous
 * call returns an observable of Option<Unit, Exception>, so a failure can arrive as a value that
 * holds the exception. NavigateTo takes a target with optional parameters, an absolute flag and an
 * animate flag. The service also covers going back, resetting the stack, closing a popup by view
 * name, and waiting for or popping all popups. WillHandleBackNavigation and the top-popup type
 * check answer synchronously.
 */
using System.Reactive;
using Mopups.Pages;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Navigation
{
    public interface IAppNavigationService
    {
        IObservable<Option<Unit, Exception>> NavigateTo(string target, bool absolute = false, bool animate = true);

        IObservable<Option<Unit, Exception>> NavigateTo(string target, INavigationParameters navParams, bool absolute = false, bool animate = true);

        IObservable<Option<Unit, Exception>> GoBack(bool animate = true);

        IObservable<Option<Unit, Exception>> GoBack(INavigationParameters navParams, bool animate = true);

        bool WillHandleBackNavigation();

        IObservable<Option<Unit, Exception>> ResetNavigationStack(string target);

        IObservable<Option<Unit, Exception>> ClosePopup(string viewName);

        IObservable<Option<Unit, Exception>> WaitToRemoveAllPopups();

        IObservable<Option<Unit, Exception>> WaitToRemoveAllPopups(CancellationToken token);

        IObservable<Option<Unit, Exception>> PopAllPopups(bool animate = true);

        bool IsPopupOfTypeOnTop<T>() where T : PopupPage;
    }
}
