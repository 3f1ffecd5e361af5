using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.BillingClient.Api;
using Optional;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Ralmetra.Navigation;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Droid.Native.Store;
using Ralmetra.Events.Store;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.SignIn;
using Ralmetra.Store;
using Ralmetra.Tests.Parts.App;
using StubServer;

namespace Ralmetra.Tests.Parts.Store;

/// <summary>
/// The Android store (Ralmetra.Droid DroidStoreService) in the app started as the Android head starts it: Play
/// billing is the stand-in (nothing offered, nothing paid unless the test says so), the server is
/// the book service stand-in, which starts no subscription.
/// </summary>
public class DroidStoreServiceTests
{
    private const string Sku = "monthly";

    private string _folder;
    private BookServer _server;
    private Mock<IDialogService> _dialogs;
    private Mock<IAppNavigationService> _navigation;
    private Mock<IConnectionFactory> _catalogue;
    private readonly List<IDisposable> _subscriptions = new();

    private sealed class AndroidHead : AppStartTests.AndroidHead
    {
        private readonly DroidStoreServiceTests _test;

        public AndroidHead(DroidStoreServiceTests test) => _test = test;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            IoCContainer.Instance.RegisterConstant(_test._dialogs.Object);
            IoCContainer.Instance.RegisterConstant(_test._navigation.Object);
            IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.IReferralUrlManager>());
            // The catalogue connection as DroidContainerIniter makes it, at the stored server address.
            IoCContainer.Instance.RegisterType<IExtendedCatalogueConnection>(() =>
            {
                var settings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                return new ExtendedCatalogueConnection(settings.ServerAddress, settings.ServerPort, 30000);
            });
            Mock.Get(IoCContainer.Instance.Resolve<Ralmetra.Mobile.Common.IPlatformInfo>())
                .Setup(p => p.HardwareInfo).Returns(new Ralmetra.Core.Comm.Http.Unlimited.HardwareData { Manufacturer = "Google", DeviceType = "phone" });
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("droid-store").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _dialogs = new Mock<IDialogService>();
        _navigation = new Mock<IAppNavigationService>();
        _catalogue = null;
        AppStartTests.Start(_server, new AndroidHead(this));
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        BillingClient.Reset();
        GpBillingClient.Clear();
        Xamarin.Essentials.Platform.CurrentActivity = new Activity();
    }

    [TearDown]
    public void TearDown()
    {
        _subscriptions.ForEach(s => s.Dispose());
        _subscriptions.Clear();
        GpBillingClient.Clear();
        BillingClient.Reset();
        Xamarin.Essentials.Platform.CurrentActivity = null;
        AppStartTests.Stop(_server, _folder);
    }

    private DroidStoreService CreateService()
    {
        if (_catalogue != null)
        {
            IoCContainer.Instance.RegisterConstant(_catalogue.Object);
        }

        return new DroidStoreService(IoCContainer.Instance);
    }

    private List<T> Record<T>()
    {
        var events = new List<T>();
        _subscriptions.Add(EventsHub.EventsStream<T>().Subscribe(e => { lock (events) events.Add(e); }));
        return events;
    }

    private static void WaitFor(Func<bool> done) => SpinWait.SpinUntil(done, TimeSpan.FromSeconds(10));

    private static void SignUp() =>
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret", 7, Domain.PLAY, Option.None<string>()));

    private static SkuDetails PlayProduct() => new SkuDetails(Sku, 9_990_000, "PLN", "P1M", "P7D");

    private static DroidStorePackage Package() =>
        new DroidStorePackage(Sku, "Unlimited", string.Empty, string.Empty, false, Enumerable.Empty<StorePackageRowInfo>(), PlayProduct());

    /// <summary>The server's answers go through this mocked catalogue connection.</summary>
    private Mock<IExtendedCatalogueConnection> Catalogue()
    {
        var connection = new Mock<IExtendedCatalogueConnection>();
        _catalogue = new Mock<IConnectionFactory>();
        _catalogue.Setup(f => f.CreateCatalogue()).Returns(connection.Object);
        return connection;
    }

    [Test]
    public void Buy_PlayLeavesTheFlowUnpaid_NoSubscriptionStarts_AndTheTransactionEnds()
    {
        SignUp();
        var started = Record<StoreEvents.SubscriptionStarted>();
        var processing = Record<StoreEvents.TransactionProcessing>();
        var service = CreateService();

        service.Buy(Package());

        WaitFor(() => processing.Count >= 3);
        Assert.That(processing.Select(p => p.InProgress), Is.EqualTo(new[] { false, true, false }));
        _dialogs.Verify(d => d.ShowToast(StringResources.AppStore_GeneralError));
        Assert.IsEmpty(started);
    }

    [Test]
    public void Buy_PaidInPlay_TheServerRefusesTheSubscription_SoItNeitherStartsNorIsAcknowledged()
    {
        SignUp();
        var purchase = new Purchase("com.ralmetra.android", Sku, "token-1", PurchaseState.Purchased);
        BillingClient.PayNextPurchaseFlow(purchase);
        var started = Record<StoreEvents.SubscriptionStarted>();
        var errors = Record<ActivateSubscriptionError>();
        var service = CreateService();

        service.Buy(Package());

        WaitFor(() => errors.Count > 0 && !service.IsTransactionInProgress);
        Assert.That(errors, Is.EqualTo(new[] { ActivateSubscriptionError.StartSubscriptionFailed }));
        Assert.AreEqual("7", purchase.AccountIdentifiers.ObfuscatedAccountId);
        Assert.IsFalse(purchase.IsAcknowledged);
        Assert.IsEmpty(started);
        Assert.IsFalse(service.IsTransactionInProgress);
    }

    [TestCase(Errors.ERR_DUPLICATE_SUBSCRIPTION, ActivateSubscriptionError.PackageNotExists)]
    [TestCase(Errors.ERR_UNLIMITED_EXPIRED, ActivateSubscriptionError.PackageExpired)]
    public void Buy_PaidInPlay_TheServersRefusal_IsReportedByItsReason(Errors refusal, ActivateSubscriptionError expected)
    {
        SignUp();
        var connection = Catalogue();
        connection.Setup(c => c.SendNew<ManagementTransactionResponse>(It.IsAny<AbstractHttpRestRequest>(), It.IsAny<bool>()))
            .Throws(new ProtocolException(refusal));
        BillingClient.PayNextPurchaseFlow(new Purchase("com.ralmetra.android", Sku, "token-2", PurchaseState.Purchased));
        var errors = Record<ActivateSubscriptionError>();
        var service = CreateService();

        service.Buy(Package());

        WaitFor(() => errors.Count > 0);
        Assert.That(errors, Is.EqualTo(new[] { expected }));
    }

    /// <summary>The stand-in's price list (monthly and yearly plans), asked over TLS on its port as the app asks it.</summary>
    [Test]
    public void LoadActivePackages_OffersWhatBothPlayAndTheServerKnow_WithTheTrialOnTheButton()
    {
        BillingClient.Offer(PlayProduct());
        var results = Record<StoreEvents.AvailableProductResultReceived>();
        var service = CreateService();

        service.LoadActivePackages();

        WaitFor(() => results.Count > 0);
        var package = results.Single().Result.ValueOr(() => throw new AssertionException("no packages")).Single();
        Assert.AreEqual(Sku, package.Id);
        Assert.AreEqual("Unlimited, one month", package.Title);
        Assert.AreEqual(string.Format(StringResources.Store_BuyButtonTrialFormat, 7), package.MainDescription);
        Assert.That(package.Description.Select(r => (r.Text, r.Attribute)), Is.EqualTo(new[] { ("Every book of the service", StorePackageTextAttribute.Bold) }));
        Assert.IsTrue(package.AllowFreeTrial);
    }

    [Test]
    public void StorePackageFactory_WithoutATrial_ThePriceNamesTheBillingPeriod_InTheFormItsCountTakes()
    {
        string Offer(string period) => StorePackageFactory.Create(
            new SkuDetails(Sku, 9_990_000, "PLN", period, null), new UnlPacketData { PacketId = Sku }, false).MainDescription;

        Assert.AreEqual($"{9.99m} pln {StringResources.AppStore_SubsSingleMonth}", Offer("P1M"));
        Assert.AreEqual($"{9.99m} pln 3\u00A0{StringResources.AppStore_SubsFewMonth}", Offer("P3M"));
        Assert.AreEqual($"{9.99m} pln {StringResources.AppStore_SubsEvery} 6\u00A0{StringResources.AppStore_SubsPluralMonth}", Offer("P6M"));
    }

    [Test]
    public void LoadActivePackages_PlayOffersNothing_NoPackagesAreAvailable()
    {
        var connection = Catalogue();
        var list = new PacketListResponse { NativePriceList = true };
        list.AddRange(new[] { new UnlPacketData { PacketId = Sku, PacketName = "Unlimited" } });
        connection.Setup(c => c.SendNew<PacketListResponse>(It.IsAny<AbstractHttpRestRequest>(), It.IsAny<bool>())).Returns(list);
        var results = Record<StoreEvents.AvailableProductResultReceived>();
        var service = CreateService();

        service.LoadActivePackages();

        WaitFor(() => results.Count > 0);
        Assert.AreEqual(StoreError.NoAvailablePackages,
            results.Single().Result.Match(_ => (StoreError?)null, error => error.Status));
    }

    [Test]
    public void RestoreSubscription_PlayHoldsNothing_ASignedOutUserIsOfferedTheSignIn()
    {
        _dialogs.Setup(d => d.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(DialogResult.Positive));
        _navigation.Setup(n => n.NavigateTo(It.IsAny<string>(), It.IsAny<INavigationParameters>(), false, true))
            .Returns(Observable.Return(Option.Some<System.Reactive.Unit, Exception>(System.Reactive.Unit.Default)));
        var service = CreateService();

        service.RestoreSubscription();

        WaitFor(() => _navigation.Invocations.Count > 0);
        _navigation.Verify(n => n.NavigateTo(Ralmetra.Constants.Views.AppLoginView,
            It.Is<INavigationParameters>(p => (AppLoginScreen)p["TargetScreen"] == AppLoginScreen.Login), false, true));
        Assert.IsFalse(service.RestoreInProgress);
    }
}
