/*
 * Checks the static rules in DashboardPanels that decide whether each dashboard panel may be shown
 * for an IUnlimitedInfo, and the panels its factory methods build. SetUp gives every test fresh
 * Moq doubles, a DryIoc container and a fake Realm. Each test then sets only the IUnlimitedInfo
 * getters and the AppConfig.LastRunUtc value that its rule needs. LastRunUtc is never passed to
 * DashboardPanels, so the tests depend on it being reached through the container that SetUp hands
 * to IoCContainer.ConfigureContainer. Panel tests subscribe to CommandRequest on an immediate
 * scheduler and then execute Command, so the emitted PanelAction is checked inside the same call.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dashboard;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Dashboard;

/// <summary>
/// Each rule is checked the same way: an error code alone, then each refused state, then expiry,
/// then the local-time comparison, then the rule-specific extra such as word counts or days left.
/// Together these pin down which input decides the result.
/// </summary>
[TestFixture]
public class DashboardPanelsTests
{
    /// <summary>
    /// Used with ObserveOn and SubscribeOn on every CommandRequest subscription. The
    /// PaymentRejected tests read their flag right after Command.Execute, so they depend on this
    /// scheduler delivering the action synchronously.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Recreated in every SetUp and holds the settings repository and reader as constants. It is
    /// the route by which settings reach code that does not receive them as arguments.
    /// </summary>
    private IContainer _container = null!;
    /// <summary>
    /// Recreated per test, so a getter value set in one test never carries over to another. Its
    /// ErrorCode, State, LocalExpirationTime, LocalTimestampUtc, WordsLeft, PurchaseWordLimit,
    /// WordAutoPurchase, IsInLastAgreementPeriod and TransferMethod are the inputs the rules are
    /// tested against.
    /// </summary>
    private Mock<IUnlimitedInfo> _unlimitedInfo = null!;
    /// <summary>
    /// A real reader over the fake Realm rather than a mock, registered in the container next to
    /// the mocked repository.
    /// </summary>
    private ISettingsReader _settingsReader = null!;
    /// <summary>
    /// Mocked repository whose set-up member in this file is AppConfig, which returns _appConfig.
    /// </summary>
    private Mock<ISettingsRepository> _settingsRepository = null!;
    /// <summary>
    /// LastRunUtc on this mock is compared with LocalTimestampUtc. A LastRunUtc one day after
    /// LocalTimestampUtc is the "tempered" case, and one day or 60 seconds before is the normal
    /// case.
    /// </summary>
    private Mock<IAppConfig> _appConfig = null!;
    /// <summary>
    /// Kept open for the whole test and disposed first in TearDown.
    /// </summary>
    private Realm _realm = null!;
    /// <summary>
    /// Owns the fake store behind the Realm factory. It is disposed after _realm, once nothing
    /// opened from it is still in use.
    /// </summary>
    private FakeRealmConfig _fakeRealmConfig = null!;

    /// <summary>
    /// Runs before every test and rebuilds all shared state, so the tests share nothing and can run
    /// in any order.
    /// </summary>
    [SetUp]
    public void SetUp()
    {
        _container = new DryIocAdapter();
        // Strict mock with SetupAllProperties. Tests then override single getters with SetupGet or
        // Setup, which act the same for a property getter.
        _unlimitedInfo = new Mock<IUnlimitedInfo>(MockBehavior.Strict).SetupAllProperties();
        // Same construction as _unlimitedInfo. The AppConfig getter is set up further down.
        _settingsRepository = new Mock<ISettingsRepository>(MockBehavior.Strict).SetupAllProperties();
        // Registered as a constant. The AppConfig setup made after this call still applies,
        // because it changes this same object rather than registering another one.
        _container.RegisterConstant(_settingsRepository.Object);

        _fakeRealmConfig = new FakeRealmConfig();
        // One factory serves both the opened instance and SettingsReader, so both work against the
        // same fake store.
        var realmFactory = RealmFactory.Create(_fakeRealmConfig);
        // Opens the instance that TearDown disposes.
        _realm = realmFactory.GetInstance();
        _settingsReader = SettingsReader.Create(realmFactory);
        // The reader is registered as a constant alongside the repository before the container is
        // handed over.
        _container.RegisterConstant(_settingsReader);

        _appConfig = new Mock<IAppConfig>(MockBehavior.Strict).SetupAllProperties();
        // Ties the repository to the shared _appConfig mock. A LastRunUtc set later in a test is
        // therefore what anything reading AppConfig through the repository sees.
        _settingsRepository.SetupGet(x => x.AppConfig).Returns(_appConfig.Object);

        // Called last, once both constants and the AppConfig setup are in place.
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown()
    {
        // The Realm instance is disposed before the fake config it was opened from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// Only ErrorCode is set. NetworkError alone must be enough to refuse the trial panel, before
    /// any state or time is involved.
    /// </summary>
    [Test]
    public void CanShowTrialPeriodInfoPanel_Returns_False_When_UnlimitedInfo_HasError()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowTrialPeriodInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowTrialPeriodInfoPanel_Returns_False_When_State_Is_Not_Trial()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        // NoLicense with no error still gives false, so a state other than TrialPeriod blocks the
        // panel before expiry is considered.
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.NoLicense);
        Assert.IsFalse(DashboardPanels.CanShowTrialPeriodInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowTrialPeriodInfoPanel_Returns_False_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.TrialPeriod);
        // An expiry one day in the past counts as not valid. This uses DateTimeOffset.Now while
        // others use UtcNow; DateTimeOffset compares by UTC instant, so mixing them does not
        // change the outcome.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.Now.Subtract(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowTrialPeriodInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowTrialPeriodInfoPanel_Returns_False_When_LocalTime_Is_Tempered()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.TrialPeriod);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // Expiry is one day ahead, so the subscription is valid. Only LastRunUtc lying one day
        // after LocalTimestampUtc (now) makes this false, which isolates the local-time check.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowTrialPeriodInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowTrialPeriodInfoPanel_Returns_True_When_Requirements_Are_Fulfilled()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.TrialPeriod);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // Passing case: TrialPeriod, no error, expiry one day ahead, and LastRunUtc 60 seconds
        // before LocalTimestampUtc, so the last run is earlier than the timestamp and nothing
        // counts as tempered.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromSeconds(60)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsTrue(DashboardPanels.CanShowTrialPeriodInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowSubscriptionBlocked_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the blocked panel on its own, before any state is read.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));
    }

    /// <summary>
    /// None of these five states shows the blocked panel, whatever the expiry.
    /// </summary>
    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    public void CanShowSubscriptionBlocked_Returns_False_For_State(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));
    }

    /// <summary>
    /// For each of these four states, an expiry past the sync allowance must show the panel.
    /// </summary>
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowSubscriptionBlocked_Returns_True_When_IsSubscriptionTimeExceeded_For_State(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        // Expiry is UnlimitedInfoExtensions.MaxTimeWithoutSync plus one day in the past, so the
        // allowance is exceeded by one full day.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime)
            .Returns(DateTimeOffset.UtcNow.Subtract(UnlimitedInfoExtensions.MaxTimeWithoutSync)
                .Subtract(TimeSpan.FromDays(1)));
        Assert.IsTrue(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowSubscriptionBlocked_Returns_False_When_Subscription_Time_Is_Not_Exceeded_For_State_Recurring()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // Expiry is one day inside the allowance: already passed, but by less than
        // MaxTimeWithoutSync. For RecurringSubscription that is not enough to show the panel.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime)
            .Returns(DateTimeOffset.UtcNow.Subtract(UnlimitedInfoExtensions.MaxTimeWithoutSync)
                .Add(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));
    }

    /// <summary>
    /// Unlike RecurringSubscription, these three states show the panel as soon as expiry has
    /// passed, even inside the sync allowance. The second half of the test shows that a future
    /// expiry hides it again.
    /// </summary>
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowSubscriptionBlocked_Returns_IsSubscriptionValidWithoutSync_When_Subscription_Time_Is_Not_Exceeded(
        UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime)
            .Returns(DateTimeOffset.UtcNow.Subtract(UnlimitedInfoExtensions.MaxTimeWithoutSync)
                .Add(TimeSpan.FromDays(1)));
        // Same inside-allowance expiry that gave false for RecurringSubscription gives true here.
        Assert.IsTrue(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));

        // Moving expiry one day into the future on the same mock flips the result to false. Both
        // cases run in one test, with nothing changed but the expiry.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime)
            .Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowSubscriptionBlocked(_unlimitedInfo.Object));
    }

    [Test]
    public void SubscriptionBlockedPanel_Returns_NeedSyncPanel()
    {
        // Only checks that a panel object is built; no kind, priority or action is asserted.
        Assert.IsNotNull(DashboardPanels.SubscriptionBlockedPanel());
    }

    [Test]
    public void CanShowLocalTimeTemperedPanel_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the local-time panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    public void CanShowLocalTimeTemperedPanel_Returns_False_For_State(UnlimitedState state)
    {
        // These three states refuse the panel even with a current, ordinary LocalTimestampUtc.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.Setup(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowLocalTimeTemperedPanel_Returns_False_When_Subscription_Is_Not_Valid_For_State(
        UnlimitedState state)
    {
        // In every accepted state, an expired subscription with an ordinary timestamp gives false,
        // so expiry is checked before the local-time comparison.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowLocalTimeTemperedPanel_ReturnsTrue_WhenLocalTimestampUtcIsNotValid(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        // Expiry is in the past, as in the previous test. Only LocalTimestampUtc differs.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        // DateTimeOffset.MinValue as the timestamp shows the panel even though the subscription
        // has expired. An invalid timestamp therefore wins over the expiry check that gave false
        // just above.
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.MinValue);
        Assert.IsTrue(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowLocalTimeTemperedPanel_Returns_False_When_LocalTime_Is_Not_Tempered_For_State(
        UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // LastRunUtc one day before LocalTimestampUtc is the normal order, so with a valid expiry
        // the panel stays hidden.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.Subscription)]
    public void CanShowLocalTimeTemperedPanel_Returns_True_WhenIsSubscriptionValid_IsLocalTimeTempered_For_State(
        UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // The only change from the previous test: LastRunUtc now lies one day after
        // LocalTimestampUtc, which turns the result to true for every accepted state.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsTrue(DashboardPanels.CanShowLocalTimeTemperedPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void LocalTimeTemperedPanel_Returns_NeedSyncPanel()
    {
        // Only checks that a panel object is built.
        Assert.IsNotNull(DashboardPanels.LocalTimeTemperedPanel());
    }

    [Test]
    public void CanShowAgreementAboutToEndPanel_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the agreement panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    /// <summary>
    /// Every listed state refuses the agreement panel; the remaining RecurringSubscription state is
    /// tested separately below.
    /// </summary>
    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.Subscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    public void CanShowAgreementAboutToEndPanel_Returns_False_For_State(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowAgreementAboutToEndPanel_Returns_False_For_Recurring_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // RecurringSubscription with an expiry one day past is refused, so validity is required
        // before the agreement-period check.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowAgreementAboutToEndPanel_Returns_False_For_Recurring_When_LocalTime_Is_Tempered_For_State()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // A valid expiry but LastRunUtc one day ahead of the timestamp refuses the panel.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowLocalTimeTemperedPanel_Returns_False_For_Recurring_When_Is_Not_In_Last_Agreement_Period()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // Everything else passes (recurring, valid, not tempered), so IsInLastAgreementPeriod
        // being false is the only reason for the false result.
        _unlimitedInfo.SetupGet(x => x.IsInLastAgreementPeriod).Returns(false);
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowLocalTimeTemperedPanel_Returns_True_For_Recurring_When_IsInLastAgreementPeriod()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // Identical to the previous test except IsInLastAgreementPeriod is true, which flips the
        // result to true.
        _unlimitedInfo.SetupGet(x => x.IsInLastAgreementPeriod).Returns(true);
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsTrue(DashboardPanels.CanShowAgreementAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void AgreementAboutToEndPanel_Returns_InfoPanel()
    {
        // Expiry one day ahead is supplied before building the panel.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.Now.Add(TimeSpan.FromDays(1)));
        var panel = DashboardPanels.AgreementAboutToEndPanel(_unlimitedInfo.Object);
        Assert.AreEqual(PanelKind.Info, panel.Kind);
        Assert.AreEqual(PanelPriority.Low, panel.Priority);
        // Subscribed before Command.Execute so that the action raised by Execute is seen. Take(1)
        // ends the subscription after the first action.
        panel.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction => { Assert.AreEqual(PanelAction.OpenRegulationsPage, panelAction); });
        // Executing with a null parameter must publish OpenRegulationsPage through CommandRequest.
        panel.Command.Execute(null);
    }

    [Test]
    public void CanShowRecurringSubscriptionInfo_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the recurring info panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowRecurringSubscriptionInfo(_unlimitedInfo.Object));
    }

    /// <summary>
    /// As with the agreement panel, only RecurringSubscription is left to qualify.
    /// </summary>
    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.Subscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    public void CanShowRecurringSubscriptionInfo_Returns_False_For_State(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowRecurringSubscriptionInfo(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowRecurringSubscriptionInfo_Returns_False_For_Recurring_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // Expiry one day past refuses the panel.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowRecurringSubscriptionInfo(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowRecurringSubscriptionInfo_Returns_False_For_Recurring_When_LocalTime_Is_Tempered_For_State()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // LastRunUtc one day after LocalTimestampUtc refuses the panel.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowRecurringSubscriptionInfo(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowRecurringSubscriptionInfo_Returns_True_For_Recurring_When_IsInLastAgreementPeriod()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // True with recurring state, future expiry and normal local time. Unlike the agreement
        // panel, no IsInLastAgreementPeriod value is set here.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsTrue(DashboardPanels.CanShowRecurringSubscriptionInfo(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the word-limit panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_False_When_WordLeft_Or_PurchaseWordLimit_Has_No_Value()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);

        // Both WordsLeft and PurchaseWordLimit must hold a value. First WordsLeft is None; then
        // WordsLeft is 100 and PurchaseWordLimit is None, and both give false.
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(Option.None<int>());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));

        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(100.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(Option.None<int>());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.Subscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    public void CanShowWordLimitInfoPanel_Returns_False_For_State(UnlimitedState state)
    {
        // With 100 words left of 100, no listed state qualifies; only RecurringSubscription is
        // tried further down.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(100.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(100.Some());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_False_For_Recurring_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // Expiry one day past refuses the panel even though the word counts are set.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(100.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(100.Some());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_False_For_Recurring_When_LocalTime_Is_Tempered_For_State()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // Tempered local time refuses the panel even though the word counts are set.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(100.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(100.Some());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_True_For_Recurring_When_WordLeft_Is_Less_Then_10_Or_Equal_Percent()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        // 9 left of 100 is 9%, under the threshold, so the panel shows.
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(9.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(100.Some());

        Assert.IsTrue(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));

        // 10 left of 100 is exactly 10% and still shows, so the 10% boundary is inclusive.
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(10.Some());
        Assert.IsTrue(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitInfoPanel_Returns_False_For_Recurring_When_WordLeft_Is_Grater_Then_10_Percent()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        // 101 left of 1000 is 10.1%, just over 10%, so the panel stays hidden.
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(101.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(1000.Some());
        Assert.IsFalse(DashboardPanels.CanShowWordLimitInfoPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void WordLimitInfoPanel_Returns_InfoPanel()
    {
        // Word counts and WordAutoPurchase are supplied before the panel is built.
        _unlimitedInfo.SetupGet(x => x.WordsLeft).Returns(101.Some());
        _unlimitedInfo.SetupGet(x => x.PurchaseWordLimit).Returns(1000.Some());
        _unlimitedInfo.SetupGet(x => x.WordAutoPurchase).Returns(true);
        var panel = DashboardPanels.WordLimitInfoPanel(_unlimitedInfo.Object);
        Assert.AreEqual(PanelKind.Info, panel.Kind);
        Assert.AreEqual(PanelPriority.Low, panel.Priority);
        // Subscribed before Execute. The command must publish OpenPurchaseWordPage.
        panel.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction => { Assert.AreEqual(PanelAction.OpenPurchaseWordPage, panelAction); });
        panel.Command.Execute(null);
    }

    [Test]
    public void CanShowAccessRestricted_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the access-restricted panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowAccessRestricted(_unlimitedInfo.Object));
    }

    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.Subscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    public void CanShowAccessRestricted_Returns_False_For_State(UnlimitedState state)
    {
        // Only RecurringSubscription remains to be tested for this panel.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowAccessRestricted(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowAccessRestricted_Returns_False_For_Recurring_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // For this panel, an expiry one day in the future gives false.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowAccessRestricted(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowAccessRestricted_Returns_True_For_Recurring_When_IsSubscriptionValidWithoutSync()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.RecurringSubscription);
        // An expiry one day past gives true, the reverse of most other rules in this file.
        // Assert.That on a bool passes when it is true.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        Assert.That(DashboardPanels.CanShowAccessRestricted(_unlimitedInfo.Object));
    }

    [Test]
    public void AccessRestrictedPanel_Returns_NeedSyncPanel()
    {
        // Expiry set to now; only a non-null panel is asserted.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow);
        Assert.IsNotNull(DashboardPanels.AccessRestrictedPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowUpfrontPaymentAboutToEndPanel_Returns_False_When_UnlimitedInfo_HasError()
    {
        // A network error refuses the upfront-payment panel on its own.
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    /// <summary>
    /// BlockedSubscription is the one state left out of this list, and the remaining upfront tests
    /// use it.
    /// </summary>
    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.Subscription)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    public void CanShowUpfrontPaymentAboutToEndPanel_Returns_False_For_State(UnlimitedState state)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowAccessRestricted_Returns_False_For_Period_When_Subscription_Is_Not_Valid()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        // BlockedSubscription with an expiry one day past is refused by
        // CanShowUpfrontPaymentAboutToEndPanel.
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.BlockedSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)));
        Assert.IsFalse(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowUpfrontPaymentAboutToEndPanel_Returns_False_For_Period_When_LocalTime_Is_Tempered_For_State()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.BlockedSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)));
        // LastRunUtc one day after the timestamp refuses the panel despite a valid expiry.
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowUpfrontPaymentAboutToEndPanel_Returns_False_For_Period_When_DaysLeftInSubscription_Is_Grater_Than_31()
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.BlockedSubscription);
        // 32 days to expiry is refused. DateTimeOffset.Now and UtcNow name the same instant, so
        // this is 32 days from the current time.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.Now.Add(TimeSpan.FromDays(32)));
        _unlimitedInfo.SetupGet(x => x.IsInLastAgreementPeriod).Returns(false);
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsFalse(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    /// <summary>
    /// 6 and 7 days to expiry both show the panel, with agreement period false and normal local
    /// time.
    /// </summary>
    [TestCase(6)]
    [TestCase(7)]
    public void CanShowUpfrontPaymentAboutToEndPanel_Returns_True_For_Period_When_DaysLeftInSubscription_Is_Less_OR_Equal_31(int daysLeft)
    {
        _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.BlockedSubscription);
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(daysLeft)));
        _unlimitedInfo.SetupGet(x => x.IsInLastAgreementPeriod).Returns(false);
        _appConfig.SetupGet(config => config.LastRunUtc).Returns(DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1)).Some());
        _unlimitedInfo.SetupGet(x => x.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow);
        Assert.IsTrue(DashboardPanels.CanShowUpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void UpfrontPaymentAboutToEndPanel_Returns_InfoPanel()
    {
        // Expiry ten days ahead; the command must publish OpenRegulationsPage.
        _unlimitedInfo.SetupGet(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(10)));
        var panel = DashboardPanels.UpfrontPaymentAboutToEndPanel(_unlimitedInfo.Object);
        Assert.AreEqual(PanelKind.Info, panel.Kind);
        Assert.AreEqual(PanelPriority.Low, panel.Priority);
        panel.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction => { Assert.AreEqual(PanelAction.OpenRegulationsPage, panelAction); });
        panel.Command.Execute(null);
    }

    [Test]
    public void CanShowWordLimitReachedPanel_Returns_False_When_UnlimitedInfo_Has_Error()
    {
        // A network error refuses the limit-reached panel on its own.
        _unlimitedInfo.Setup(x => x.ErrorCode).Returns(UnlimitedError.NetworkError);
        Assert.IsFalse(DashboardPanels.CanShowWordLimitReachedPanel(_unlimitedInfo.Object));
    }

    /// <summary>
    /// Every state here refuses the panel; Subscription is the state the following tests use to
    /// reach the WordAutoPurchase check.
    /// </summary>
    [TestCase(UnlimitedState.ContractRemoved)]
    [TestCase(UnlimitedState.BlockedTrialPeriod)]
    [TestCase(UnlimitedState.NoLicense)]
    [TestCase(UnlimitedState.AboutToBlockTrialPeriod)]
    [TestCase(UnlimitedState.TrialPeriod)]
    [TestCase(UnlimitedState.BlockedPeriodChanged)]
    [TestCase(UnlimitedState.RecurringSubscription)]
    [TestCase(UnlimitedState.BlockedSubscription)]
    public void CanShowWordLimitReachedPanel_Returns_False_For_State(UnlimitedState state)
    {
        _unlimitedInfo.Setup(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.Setup(x => x.State).Returns(state);
        Assert.IsFalse(DashboardPanels.CanShowWordLimitReachedPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitReachedPanel_Returns_False_When_WordAutoPurchase_Is_True()
    {
        _unlimitedInfo.Setup(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.Setup(x => x.State).Returns(UnlimitedState.Subscription);
        // With Subscription state, WordAutoPurchase true is enough to refuse the panel.
        _unlimitedInfo.Setup(x => x.WordAutoPurchase).Returns(true);
        Assert.IsFalse(DashboardPanels.CanShowWordLimitReachedPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void CanShowWordLimitReachedPanel_Returns_True_When_WordAutoPurchase_Is_False()
    {
        _unlimitedInfo.Setup(x => x.ErrorCode).Returns(UnlimitedError.NoError);
        _unlimitedInfo.Setup(x => x.State).Returns(UnlimitedState.Subscription);
        // Same as the previous test but with WordAutoPurchase false, which shows the panel.
        _unlimitedInfo.Setup(x => x.WordAutoPurchase).Returns(false);
        Assert.IsTrue(DashboardPanels.CanShowWordLimitReachedPanel(_unlimitedInfo.Object));
    }

    [Test]
    public void WordLimitReachPanel_Returns_InfoPanel_With_Empty_ActionTitle()
    {
        // Takes no IUnlimitedInfo. It must be Info with Low priority and an ActionTitle equal to
        // string.Empty.
        var panel = DashboardPanels.WordLimitReachPanel();

        Assert.AreEqual(PanelPriority.Low, panel.Priority);
        Assert.AreEqual(PanelKind.Info, panel.Kind);
        Assert.AreEqual(string.Empty, panel.ActionTitle);
    }

    /// <summary>
    /// "google-play" maps to PayOnGooglePlay. The other string maps to OpenPaymentSettingsPage, the
    /// same action the None case expects.
    /// </summary>
    [TestCase("other-transfer-method", PanelAction.OpenPaymentSettingsPage)]
    [TestCase("google-play", PanelAction.PayOnGooglePlay)]
    public void PaymentRejectedPanel_ForTransferMethod_ProvidesProperAction(string transferMethod,
        PanelAction expectedAction)
    {
        // TransferMethod is the input that chooses the action; expiry is supplied too before the
        // panel is built.
        _unlimitedInfo.Setup(x => x.TransferMethod).Returns(Option.Some(transferMethod));
        _unlimitedInfo.Setup(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(10)));
        var panel = DashboardPanels.PaymentRejectedPanel(_unlimitedInfo.Object);
        var wasPublished = false;

        // Where lets only the expected action set the flag, so publishing any other action leaves
        // wasPublished false and the assert fails.
        panel.CommandRequest
            .Where(action => action == expectedAction)
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(_ => { wasPublished = true; });

        panel.Command.Execute(null);
        // Checked straight after Execute, so the action must have been delivered during that call.
        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void PaymentRejectedPanel_ForNoneTransferMethod_ProvidesChangePaymentAction()
    {
        // No transfer method at all must also lead to OpenPaymentSettingsPage.
        _unlimitedInfo.Setup(x => x.TransferMethod).Returns(Option.None<string>());
        _unlimitedInfo.Setup(x => x.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.Add(TimeSpan.FromDays(10)));
        var panel = DashboardPanels.PaymentRejectedPanel(_unlimitedInfo.Object);
        var wasPublished = false;

        panel.CommandRequest
            .Where(action => action == PanelAction.OpenPaymentSettingsPage)
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(_ => { wasPublished = true; });

        // Execute must publish OpenPaymentSettingsPage before the flag is checked.
        panel.Command.Execute(null);
        Assert.IsTrue(wasPublished);
    }
}
