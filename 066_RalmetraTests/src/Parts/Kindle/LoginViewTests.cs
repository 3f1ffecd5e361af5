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
        [Test]
        public void WrongPassword_TypedThroughTheTerminal_ShowsTheWrongLoginError()
        {
            var sync = new Mock<ISyncManager>();
            sync.Setup(s => s.SignInAsync("reader@example.com", "wrong")).ThrowsAsync(new ProtocolException(Ralmetra.Core.Comm.Enums.Errors.ERR_WRONG_PASS));
            var output = new StringWriter();
            Console.SetIn(new StringReader("1 reader@example.com\n2 wrong\n5\nwait 1\nquit\n"));
            Console.SetOut(output);
            try
            {
                Xwt.Application.Initialize(Xwt.ToolkitType.XamMac);
                var icon = Xwt.Drawing.Image.FromStream(ImagesReciever.GetEmbeddedImage("favicon32.png"));
                Xwt.Application.Invoke(() => new LoginView(sync.Object, icon).ShowLoginWindow("http://localhost:5000/"));
                Xwt.Application.Run();
            }
            finally
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }

            Assert.That(output.ToString(), Does.Contain(TextResources.WrongLoginOrPass));
            sync.Verify(s => s.SignInAsync("reader@example.com", "wrong"));
        }
    }
}
