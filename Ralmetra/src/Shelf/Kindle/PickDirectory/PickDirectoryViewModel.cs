using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Shelf.Kindle.PickDirectory
{
    /// <summary>
    /// Setup step where the user picks the Kindle's folder (its storage root); the chosen folder
    /// goes to the serial number step. Picking nothing shows the error view, from which the user
    /// picks again.
    /// </summary>
    public class PickDirectoryViewModel : BindableBase, IPickDirectoryViewModel
    {
        public const int InformationViewIndex = 0;
        public const int DirectoryNotPickedViewIndex = 1;

        private readonly IKindleDirectoryManager _directoryManager;
        private readonly ISubject<string> _pickDirectoryStream = new Subject<string>();
        private KindleViewState _viewState = KindleViewState.Default;
        private int _viewIndex = InformationViewIndex;

        public PickDirectoryViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _directoryManager = container.Resolve<IKindleDirectoryManager>();
            ButtonClickCommand = new DelegateCommand<IActionButtonInfo>(Pick);
        }

        public KindleViewState ViewState
        {
            get => _viewState;
            private set => SetProperty(ref _viewState, value);
        }

        public int ViewIndex
        {
            get => _viewIndex;
            private set => SetProperty(ref _viewIndex, value);
        }

        public ICommand ButtonClickCommand { get; }

        public IObservable<string> PickDirectoryStream => _pickDirectoryStream.AsObservable();

        private void Pick(IActionButtonInfo actionButtonInfo)
        {
            actionButtonInfo.PublishClickedEvent();
            ViewState = ViewState.WithProgressState(true);
            _directoryManager.Pick()
                .ObserveOnUI()
                .Subscribe(picked => picked.Match(
                    path =>
                    {
                        ViewState = KindleViewState.Default;
                        ViewIndex = InformationViewIndex;
                        _pickDirectoryStream.OnNext(path);
                    },
                    () =>
                    {
                        ViewState = KindleViewState.Default.WithErrorState(true);
                        ViewIndex = DirectoryNotPickedViewIndex;
                        CreatorErrorOccured.Publish();
                    }));
        }
    }
}
