using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// Keeps the screen orientation the platform reports. The platform announces each turn of the
/// device through PublishIfOrientationChanged; every service instance then takes it as its
/// current orientation and passes it on through OrientationStream, which starts with the current
/// one. A lock takes the locked orientation as current at once, since the screen turns to it.
/// </summary>
public abstract class AppOrientationService : IAppOrientationService
{
    private readonly BehaviorSubject<ViewportOrientation> _orientation;

    /// <summary>
    /// The service the container holds.
    /// </summary>
    public static IAppOrientationService Instance => IoCContainer.Instance.Resolve<IAppOrientationService>();

    protected AppOrientationService(ViewportOrientation initialOrientation)
    {
        _orientation = new BehaviorSubject<ViewportOrientation>(initialOrientation);
        // The service lives as long as the app, so this subscription is never ended.
        EventsHub.EventsStream<OrientationChanged>().Subscribe(changed => OnOrientationChanged(changed.Orientation));
    }

    public IObservable<ViewportOrientation> OrientationStream => _orientation.DistinctUntilChanged();

    public ViewportOrientation CurrentOrientation => _orientation.Value;

    public virtual void LockOrientation(ViewportOrientation orientation) => OnOrientationChanged(orientation);

    /// <summary>
    /// Each platform says which devices count as phones.
    /// </summary>
    public abstract void ForcePhonePortrait();

    public abstract void ReleaseForcePhonePortrait();

    /// <summary>
    /// Announces the orientation the screen now has, unless the service already has it.
    /// </summary>
    public static void PublishIfOrientationChanged(ViewportOrientation orientation)
    {
        if (Instance.CurrentOrientation != orientation)
        {
            EventsHub.Publish(new OrientationChanged(orientation));
        }
    }

    private void OnOrientationChanged(ViewportOrientation orientation)
    {
        if (_orientation.Value != orientation)
        {
            _orientation.OnNext(orientation);
        }
    }

    /// <summary>
    /// The screen turned to Orientation.
    /// </summary>
    public class OrientationChanged
    {
        public OrientationChanged(ViewportOrientation orientation)
        {
            Orientation = orientation;
        }

        public ViewportOrientation Orientation { get; }
    }
}
