using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Android.Content;
using Newtonsoft.Json;
using Optional;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Tests.Parts.Books;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The head's background entry points as Android drives them from outside the app: services it
/// starts, push messages it hands to the messaging service, providers it queries. A test that signs
/// the server's account in signs it out again (the logout also clears the synced books).
/// </summary>
public partial class AndroidHostTests
{
    [Test, Order(10)]
    public void SyncService_Started_BringsTheAccountsBooksIntoRealm()
    {
        var title = AddServerBook("sync.epub");
        SignIn();
        try
        {
            _host.Looper.Dispatch(() => _host.Runtime.StartService("ralmetra.services.SyncService"));

            Assert.IsTrue(WaitFor(() => Titles().Contains(title)), "the synced book is not in Realm");
        }
        finally
        {
            SignOut();
        }
    }

    [Test, Order(12)]
    public void APushMessage_HandedToTheFirebaseService_ShowsItsNotification()
    {
        var message = new Message("Listen now", "New audiobook", PushAction.MainScreen) { Version = PushProtocol.OpenInAppUrl, Filter = new Filter() };
        var intent = new Intent("com.google.firebase.MESSAGING_EVENT");
        intent.PutExtra("json", JsonConvert.SerializeObject(message));

        _host.Looper.Dispatch(() => _host.Runtime.DeliverToService(intent));

        Assert.IsTrue(WaitFor(() => _host.Runtime.Notifications.Values.Any(n => n.Fields.TryGetValue("ContentTitle", out var shown) && (string)shown == message.Title)),
            "the push message's notification is not shown");
    }

    private string AddServerBook(string file)
    {
        File.WriteAllBytes(Path.Combine(_folder, file), TestEpub.Create().ToArray());
        _server.Library.Scan();
        return _server.Library.Books.Single(b => b.File == file).Title;
    }

    private RemoteCertificateValidationCallback _appsCertificateCheck;

    /// <summary>
    /// The account is activated on the server and stored as the app's signed-in user. The server's TLS
    /// certificate is among the user's trusted roots, but .NET on Linux reads that store once per
    /// process, before this process's server put it there: the app's own check is given what the
    /// store says now.
    /// </summary>
    private void SignIn()
    {
        RuntimeHelpers.RunClassConstructor(typeof(SslCoreWrapper).TypeHandle);
        _appsCertificateCheck = ServicePointManager.ServerCertificateValidationCallback;
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            _appsCertificateCheck(sender, certificate, chain, errors == SslPolicyErrors.RemoteCertificateChainErrors && UserTrusts(certificate) ? SslPolicyErrors.None : errors);
        var core = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx");
        long deviceId = core.ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("jan", "secret", deviceId, Domain.Ralmetra, Option.None<string>()));
    }

    private void SignOut()
    {
        _host.Looper.Dispatch(() => new LogoutWorkflow(IoCContainer.Instance).Logout());
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
        ServicePointManager.ServerCertificateValidationCallback = _appsCertificateCheck;
    }

    private static bool UserTrusts(X509Certificate certificate)
    {
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadOnly);
        return roots.Certificates.Find(X509FindType.FindByThumbprint, certificate.GetCertHashString(), false).Count > 0;
    }

    private static IRealmFactory Realms() => IoCContainer.Instance.Resolve<IRealmFactory>();

    private static List<string> Titles() =>
        Realms().UseRepository<IPublicationRepository, List<string>>(r => r.GetAllPublications().Select(p => p.Title).ToList());

    /// <summary>Runs the main thread until the condition holds (at most 30 s).</summary>
    private bool WaitFor(Func<bool> condition)
    {
        for (var waited = 0; waited < 60; waited++)
        {
            if (condition())
                return true;
            _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
        }
        return condition();
    }
}
