using Ralmetra.Kindle.MacUsb;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Tests.Parts.Kindle
{
    [TestFixture]
    public class MacUsbHandlerTests
    {
        [Test]
        public async Task TryDetectKindle_FolderSetting_AsksSerialOnceThenKeepsDevice()
        {
            var folder = Directory.CreateTempSubdirectory("kindle").FullName;
            var handler = new MacUsbHandler(Mock.Of<IUIDispatcher>()) { MountedKindleFolder = folder };
            handler.SetIsAskForId(true);
            int asked = 0;
            handler.AskForKindleId += d => { asked++; return Task.FromResult("B00E1234567890AB"); };

            var first = (await handler.TryDetectKindle(true)).ValueOr((KindleDetectResult)null);
            var second = (await handler.TryDetectKindle(true)).ValueOr((KindleDetectResult)null);
            Directory.Delete(folder);
            var gone = (await handler.TryDetectKindle(true, true)).ValueOr((KindleDetectResult)null);

            Assert.That((first.Status, first.Device.Pid, asked), Is.EqualTo((KindleDetectStatus.Detected, "B00E1234567890AB", 1)));
            Assert.That(second.Device, Is.SameAs(first.Device));
            Assert.That(gone.Status, Is.EqualTo(KindleDetectStatus.NotDetected));
        }
    }
}
