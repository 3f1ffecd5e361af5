/*
 * Declares the disposable store page hosting the store and browser view models, with a flag for
 * when regulations are shown.
 */
using System;
using System.Windows.Input;
using Ralmetra.Browser;

namespace Ralmetra.Store
{
    public interface IMainStoreViewModel: IDisposable
    {
        string Title { get; }
        ICommand GoBackCommand { get; }
        IStoreViewModel StoreViewModel { get; }
        IBrowserActionViewModel BrowserViewModel { get; }
        bool AreRegulationsShown { get; }
    }
}
