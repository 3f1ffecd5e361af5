using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Tests.Parts.UI;

[TestFixture]
public class AppOrientationTests
{
    /// <summary>
    /// As a platform's service: every device counts as a phone.
    /// </summary>
    private sealed class PhoneOrientationService : AppOrientationService
    {
        public PhoneOrientationService() : base(ViewportOrientation.Portrait)
        {
        }

        public override void ForcePhonePortrait() => LockOrientation(ViewportOrientation.Portrait);

        public override void ReleaseForcePhonePortrait()
        {
        }
    }

    [Test]
    public void ATurnThePlatformReports_ReachesSubscribersOnce_AndTheLockTurnsItBack()
    {
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        var service = new PhoneOrientationService();
        IoCContainer.Instance.RegisterConstant<IAppOrientationService>(service);
        var seen = new List<ViewportOrientation>();
        using var subscription = service.OrientationStream.Subscribe(seen.Add);

        AppOrientationService.PublishIfOrientationChanged(ViewportOrientation.Landscape);
        AppOrientationService.PublishIfOrientationChanged(ViewportOrientation.Landscape);
        service.ForcePhonePortrait();

        Assert.That(seen, Is.EqualTo(new[] { ViewportOrientation.Portrait, ViewportOrientation.Landscape, ViewportOrientation.Portrait }));
        Assert.That(service.CurrentOrientation, Is.EqualTo(ViewportOrientation.Portrait));
    }
}
