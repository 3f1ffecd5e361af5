using Ralmetra.Reader.I10n;
using Ralmetra.Tests.Parts.Engine;

namespace Ralmetra.Tests.Parts.L10n
{
    [TestFixture]
    public class LocaleTests
    {
        [Test]
        public void ProtocolMessage_GetsItsText_AndAnUnknownOneTheGenericError()
        {
            EngineHost.Start();

            Assert.That(Locale.getProtocolExceptionMessage("server internal error"), Is.EqualTo(Locale.getText("protocol_server_internal_error")));
            Assert.That(Locale.getProtocolExceptionMessage("no such message"), Is.Not.Null.And.EqualTo(Locale.getText("protocol_error")));
        }
    }
}
