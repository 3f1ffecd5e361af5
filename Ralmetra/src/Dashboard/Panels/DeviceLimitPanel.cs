using System;
using System.Reactive.Linq;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// Shown when the server refused this device for the account's device limit. Its action either
/// recycles a device slot (then the panel stays in progress until the device manager has finished
/// recycling) or leads to a bigger plan.
/// </summary>
public class DeviceLimitPanel : InfoPanel
{
    private IDisposable _recycleSubscription;

    public DeviceLimitPanel(UnlimitedError error, PanelAction action)
        : base(PanelPriority.High, PanelKind.Negative, () => error == UnlimitedError.DEVICE_COUNT, action)
    {
        Title = StringResources.DeviceLimitReachedHint;
        ActionTitle = action == PanelAction.RecycleDevice ? StringResources.DeviceRecycle : StringResources.UpgradeSubscription;
    }

    protected override void OnCommand()
    {
        if (Action.Contains(PanelAction.RecycleDevice) && !InProgress)
        {
            InProgress = true;
            _recycleSubscription?.Dispose();
            _recycleSubscription = IoCContainer.Instance.Resolve<IDeviceManager>().IsRecycling
                .SkipWhile(isRecycling => !isRecycling)
                .FirstAsync(isRecycling => !isRecycling)
                .Subscribe(_ => InProgress = false);
        }

        base.OnCommand();
    }
}
