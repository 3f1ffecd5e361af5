/*
 * Checks that ChangeThemeViewModel offers Light, Dark and E_ink among its selectable modes, with
 * one test case per theme; TearDown disposes the Realm and its fake configuration after each case.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Realms;
using System.Linq;

namespace Ralmetra.Tests.MainMenu.Settings;

[TestFixture]
public class ChangeThemeViewModelTests
{
    readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    IContainer _container;

    Mock<IRealmFactory> _realmFactory;
    Mock<ISettingsRepository> _settingsRepository;
    Mock<IAccountSettings> _accountSettings;

    Realm _realm;
    FakeRealmConfig _fakeRealmConfig;

    [TearDown]
    public void TearDown()
    {
        _realm!.Dispose();
        _fakeRealmConfig!.Dispose();
    }

    [TestCase(UITheme.Light)]
    [TestCase(UITheme.Dark)]
    [TestCase(UITheme.E_ink)]
    public void Modes_ShouldContain_ExpectedMode(UITheme expectedMode)
    {
        ChangeThemeViewModel target = new ChangeThemeViewModel(_container);
        // Matches on each mode's Item, so the case passes as long as at least one entry wraps the
        // expected theme, whatever its position or label.
        Assert.IsTrue(target.Modes.Any(m => m.Item == expectedMode));
    }
}
