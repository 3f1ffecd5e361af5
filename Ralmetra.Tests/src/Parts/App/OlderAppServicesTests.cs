using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Services;
using Ralmetra.Tests.Parts.Engine;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The older app's sign-in service as Android runs it: each start command is handled on the
/// service's worker thread against the book service stand-in, and its result comes back as an
/// ordered broadcast under the request's action.
/// </summary>
[TestFixture]
public class OlderAppServicesTests
{
    private class Results : BroadcastReceiver
    {
        public readonly BlockingCollection<Intent> Received = new BlockingCollection<Intent>();

        public override void OnReceive(Context context, Intent intent) => Received.Add(intent);
    }

    [Test]
    public void SignUpService_Login_RefusesAWrongPasswordThenActivatesTheDevice()
    {
        string dir = EngineHost.Start();
        using var server = new BookServer(LocalHttpServer.FreePort(), Directory.CreateDirectory(Path.Combine(dir, "signup-books")).FullName, "ewa", "secret");
        server.Start();
        Config.Instance.ServerAddress = "127.0.0.1";
        Config.Instance.CoreServerPort = server.Port;
        SslCoreWrapper.SSL_PORT_OFFSET = 363;
        var container = new DryIocAdapter();
        container.RegisterConstant(Mock.Of<INativeErrorTranslator>(t => t.Translate(It.IsAny<Exception>()) == Optional.Option.None<string>()));
        IoCContainer.ConfigureContainer(container);
        container.RegisterConstant<ILocalize>(Localize.Instance);

        var service = new SignUpService();
        var results = new Results();
        service.RegisterReceiver(results, new IntentFilter(SignUpService.LoginAction));
        try
        {
            Intent Login(string password) => new Intent(service, typeof(SignUpService)).SetAction(SignUpService.LoginAction)
                .PutExtra(SignUpService.LoginExtra, "ewa").PutExtra(SignUpService.PasswordExtra, password);
            service.OnStartCommand(Login("wrong"), 0, 1);
            service.OnStartCommand(Login("secret"), 0, 2);

            Assert.That(results.Received.TryTake(out var refused, 30000), Is.True, "no result for the wrong password");
            Assert.That(refused.GetBooleanExtra(SignUpService.SucceeedExtra, true), Is.False);
            Assert.That(refused.GetStringExtra(SignUpService.ErrorExtra), Is.Not.Empty);
            Assert.That(results.Received.TryTake(out var accepted, 30000), Is.True, "no result for the right password");
            Assert.That(accepted.GetBooleanExtra(SignUpService.SucceeedExtra, false), Is.True, accepted.GetStringExtra(SignUpService.ErrorExtra));
            Assert.That(Config.Instance.IsActivated, Is.True);
            Assert.That(Config.Instance.UserName, Is.EqualTo("ewa"));
        }
        finally
        {
            service.UnregisterReceiver(results);
        }
    }
}
