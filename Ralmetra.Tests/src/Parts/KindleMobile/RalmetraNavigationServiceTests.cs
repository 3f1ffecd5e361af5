using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Platform;

namespace Ralmetra.Tests.Parts.KindleMobile;

/// <summary>
/// The send-error page: the support site's help page of the country the account stands in.
/// </summary>
[TestFixture]
public class RalmetraNavigationServiceTests
{
    [Test]
    public void SendErrorPage_OpensTheHelpPageOfTheStoredCountry()
    {
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        var browser = new Mock<IExternalBrowserService>();
        IoCContainer.Instance.RegisterConstant(browser.Object);
        IoCContainer.Instance.RegisterConstant(Mock.Of<ISettingsReader>(r => r.GetSettings(It.IsAny<Func<IAccountSettings, Country>>()) == Country.Germany));

        new RalmetraNavigationService().NavigateToSendErrorPage();

        browser.Verify(b => b.Open(It.Is<string>(url => url.EndsWith("/support/de/"))));
    }
}
