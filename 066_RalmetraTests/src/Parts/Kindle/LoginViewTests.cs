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
        private static string RunLoginWindow(ISyncManager sync, string input)
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                Xwt.Application.Initialize(Xwt.ToolkitType.XamMac);
                var icon = Xwt.Drawing.Image.FromStream(ImagesReciever.GetEmbeddedImage("favicon32.png"));
                Xwt.Application.Invoke(() => new LoginView(sync, icon).ShowLoginWindow("http://localhost:5000/"));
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
            string opener = Path.Combine(Directory.CreateTempSubdirectory("opener").FullName, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > \"$0.url\"\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
            try
            {
                RunLoginWindow(Mock.Of<ISyncManager>(), "6\nwait 1\nquit\n");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.That(() => File.Exists(opener + ".url") ? File.ReadAllText(opener + ".url") : null, Is.EqualTo("http://localhost:5000/register\n").After(5000, 100));
            Directory.Delete(Path.GetDirectoryName(opener), true);
        }
    }
}
