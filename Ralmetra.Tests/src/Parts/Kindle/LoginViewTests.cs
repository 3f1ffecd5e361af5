using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Views;
using Ralmetra.Kindle.Resources;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class LoginViewTests
    {
        /// <summary>Shows the login window in the terminal, types the input lines and returns what was printed.</summary>
        private static string RunLoginWindow(ISyncManager sync, string input) =>
            RunWindows(() => new LoginView(sync, Xwt.Drawing.Image.FromStream(ImagesReciever.GetEmbeddedImage("favicon32.png"))).ShowLoginWindow("http://localhost:5000/"), input);

        /// <summary>Shows the program's windows in the terminal, types the input lines and returns what was printed.</summary>
        internal static string RunWindows(Action show, string input) => RunWindows(show, _ => new StringReader(input));

        /// <summary>As above, with the input made from a reader of what was printed so far.</summary>
        internal static string RunWindows(Action show, Func<Func<string>, TextReader> input)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // Console.Out writes under a lock on itself, so the printed text is read whole.
            Console.SetIn(input(() => { lock (Console.Out) return output.ToString(); }));
            try
            {
                Xwt.Application.Initialize(Xwt.ToolkitType.XamMac);
                Xwt.Application.Invoke(show);
                Xwt.Application.Run();
            }
            finally
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }

            return output.ToString();
        }

        [Test]
        public void WrongPassword_TypedThroughTheTerminal_ShowsTheWrongLoginError()
        {
            var sync = new Mock<ISyncManager>();
            sync.Setup(s => s.SignInAsync("reader@example.com", "wrong")).ThrowsAsync(new ProtocolException(Ralmetra.Core.Comm.Enums.Errors.ERR_WRONG_PASS));

            string output = RunLoginWindow(sync.Object, "1 reader@example.com\n2 wrong\n5\nwait 1\nquit\n");

            Assert.That(output, Does.Contain(TextResources.WrongLoginOrPass));
            sync.Verify(s => s.SignInAsync("reader@example.com", "wrong"));
        }

        [Test, Platform("Linux")]
        public void RegisterLink_OpensItsAddressThroughTheShell()
        {
            Assert.That(OpenedThroughTheShell(() => RunLoginWindow(Mock.Of<ISyncManager>(), "6\nwait 1\nquit\n")), Is.EqualTo("http://localhost:5000/register\n"));
        }

        /// <summary>The address that the shell's URL opener (xdg-open, first on the PATH) is given while the action runs.</summary>
        internal static string OpenedThroughTheShell(Action run)
        {
            string opener = Path.Combine(Directory.CreateTempSubdirectory("opener").FullName, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > \"$0.url\"\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
            try
            {
                run();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            for (int waited = 0; waited < 50 && new FileInfo(opener + ".url") is not { Exists: true, Length: > 0 }; waited++)
            {
                System.Threading.Thread.Sleep(100);
            }

            string opened = File.Exists(opener + ".url") ? File.ReadAllText(opener + ".url") : null;
            Directory.Delete(Path.GetDirectoryName(opener), true);
            return opened;
        }
    }
}
