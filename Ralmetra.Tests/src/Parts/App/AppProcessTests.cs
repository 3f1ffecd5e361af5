using System.Diagnostics;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Tests.Parts.Books;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The app as the README starts it: the Android host stand-in as a process of its own, on the
/// fixture's data folder, against the book service stand-in (account jan / secret) on a Polish
/// phone; its output is read and the terminal's commands are written to it. The user signs in
/// first; then Android starts the app's process without its UI, for a scheduled sync or a push.
/// </summary>
[NonParallelizable]
public class AppProcessTests
{
    private string _folder;
    private BookServer _server;

    [OneTimeSetUp]
    public void StartTheServer()
    {
        _folder = Directory.CreateTempSubdirectory("app-process").FullName;
        AddServerBook("first.epub", "Pierwsza książka");
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _server.Start();
    }

    [OneTimeTearDown]
    public void StopTheServer()
    {
        _server.Dispose();
        Directory.Delete(_folder, true);
    }

    private void AddServerBook(string file, string title) =>
        File.WriteAllBytes(Path.Combine(_folder, file), TestEpub.Create(title: title).ToArray());

    /// <summary>
    /// Back on the welcome screen backs out of the app (its activity finishes, as on a phone); an .epub
    /// handed to the app then starts its activity anew and the reader opens.
    /// </summary>
    [Test, Order(0)]
    public void AnEpubViewedAfterBackingOutOfTheWelcomeScreen_OpensTheReader()
    {
        var epub = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "Download")).FullName, "viewed.epub");
        File.WriteAllBytes(epub, TestEpub.Create(title: "Wybrana książka").ToArray());
        using var app = new AppProcess(this);
        Assert.IsTrue(app.WaitFor("\n  1. [Login]"), app.Output);

        Assert.IsTrue(app.WaitFor("? back: no activity of the app runs", repeat: "back"), app.Output);
        app.Send("view " + epub);

        Assert.IsTrue(app.WaitFor("[ViewerView]"), app.Output);
    }

    [Test, Order(1)]
    public void Login_FillsTheShelfWithTheServersBooks()
    {
        using var app = new AppProcess(this);
        Assert.IsTrue(app.WaitFor("[WelcomeView]\n") && app.WaitFor("\n  1. [Login]"), app.Output);
        app.Send("1");
        Assert.IsTrue(app.WaitFor("  3. [Login]"), app.Output);
        app.Send("1 jan");
        app.Send("2 secret");
        app.Send("3");
        Assert.IsTrue(app.WaitFor("[MainView]"), app.Output);
        // The shelf's tab.
        app.Send("3");

        Assert.IsTrue(app.WaitFor("\n  Pierwsza książka\n"), app.Output);
    }

    [Test, Order(2)]
    public void SyncServiceStartedWithoutTheUi_FetchesABookAddedToTheServer()
    {
        AddServerBook("second.epub", "Druga książka");
        _server.Library.Scan();

        using var app = new AppProcess(this, "--service", "SyncService");

        // The app's log of the sync names each book it stores.
        Assert.IsTrue(app.WaitFor(".Name=Druga książka"), app.Output);
    }

    [Test, Order(3)]
    public void APushForSignedInUsers_StartedWithoutTheUi_ShowsItsNotification()
    {
        var message = new Message("Czytaj teraz", "Nowa książka", PushAction.MainScreen)
            { Version = PushProtocol.OpenInAppUrl, Filter = new Filter { Country = PushLocale.Pl, LoggedIn = true } };

        using var app = new AppProcess(this, "--push", JsonConvert.SerializeObject(message));

        Assert.IsTrue(app.WaitFor("] Nowa książka Czytaj teraz", repeat: "notifications"), app.Output);
    }

    [Test, Order(4)]
    public void WaitWithAFraction_OnAPolishPhone_IsTaken()
    {
        using var app = new AppProcess(this);
        app.Send("wait 1.5");
        app.Send("what");

        Assert.IsTrue(app.WaitFor("? what:"), app.Output);
        StringAssert.DoesNotContain("? wait", app.Output);
    }

    /// <summary>`dotnet Ralmetra.AndroidHost.dll --data &lt;folder&gt; [options]` beside the tests, with the README's settings.</summary>
    private sealed class AppProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();

        public AppProcess(AppProcessTests fixture, params string[] options)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Ralmetra.AndroidHost.dll"), "--data", Path.Combine(fixture._folder, "data") }.Concat(options))
                start.ArgumentList.Add(argument);
            start.Environment["RALMETRA_MOBILE_SERVER"] = $"http://{fixture._server.Address}/";
            start.Environment["RALMETRA_MOBILE_API_KEY"] = "test";
            start.Environment["LANG"] = "pl_PL.UTF-8";
            start.Environment.Remove("LC_ALL");
            _process = new Process { StartInfo = start };
            _process.OutputDataReceived += (_, e) => Append(e.Data);
            _process.ErrorDataReceived += (_, e) => Append(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output
        {
            get
            {
                lock (_output)
                    return _output.ToString();
            }
        }

        private void Append(string line)
        {
            lock (_output)
                _output.Append(line).Append('\n');
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        /// <summary>Waits (at most a minute) until the output holds the text, sending the command each second when one is given.</summary>
        public bool WaitFor(string text, string repeat = null)
        {
            for (var end = DateTime.UtcNow.AddMinutes(1); !Output.Contains(text) && DateTime.UtcNow < end; Thread.Sleep(1000))
            {
                if (repeat != null)
                    Send(repeat);
            }
            return Output.Contains(text);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                Send("quit");
            if (!_process.WaitForExit(10000))
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
