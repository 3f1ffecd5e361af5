/*
 * Reactive view model exposing one command for removing audiobook data.
 */
using System.Windows.Input;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Model.Settings
{
    public interface IAccountFragmentViewModel : IRxViewModel
    {
        ICommand RemoveAudiobooksDataCommand { get; }
    }
}
