/*
 * Declares the sheet for opening a publication either in the reader or in the audio player. Title
 * and Author are settable. IsOpeningReader and IsOpeningPlayer flag the two open actions, and
 * ActionInProgress flags that one of them is running.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.ViewModels;

namespace Ralmetra.Shelf.Publication.PresentationMode
{
    public interface IChoosePresentationModeViewModel : IViewModelBase,
        INotifyPropertyChanged
    {
        public ISteadyPublicationCoverModel Model { get; }
        public ICommand CloseViewCommand { get; }

        public string Title { get; set; }
        public string Author { get; set; }
        public ICommand ChooseReadModeCommand { get; }
        public ICommand ChooseAudioModeCommand { get; }
        public bool IsOpeningReader { get; set; }
        public bool IsOpeningPlayer { get; set; }
        public bool ActionInProgress { get; set; }
    }
}
