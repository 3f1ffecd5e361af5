/*
 * Drives the Kindle shelf information panel. Closing is requested through a UI event, either from
 * CloseCommand or when a device detaches in Kindle mode. The detach subscription is held in a
 * composite disposable and released in Destroy.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Input;
using Ralmetra.Events;
using Ralmetra.Core.Utils.Client.Extensions;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.ViewModels;
using Prism.Commands;

namespace Ralmetra.Shelf.KindleInformation;

public class KindleShelfInformationViewModel : ViewModelBase, IKindleShelfInformationViewModel
{
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    public KindleShelfInformationViewModel()
    {
        CloseCommand = new DelegateCommand(Close);

        // ObserveOnUI moves the detach notification to the UI thread before the close request is
        // published.
        EventsHub.EventsStream<KindleConnectionEvents.DeviceDetachedInKindleMode>()
            .ObserveOnUI()
            .Subscribe(_ => { Close(); })
            .DisposeWith(_subscriptions);
    }

    public ICommand CloseCommand { get; }

    private static void Close() => UiEvents.KindleShelfInformationCloseRequested.Publish();
    
    public override void Destroy()
    {
        base.Destroy();
        _subscriptions.Dispose();
    }
}
