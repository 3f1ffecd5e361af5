using Ralmetra.Mobile.Localization;

namespace Ralmetra.Tests.Parts.L10n
{
    public class StringResourcesTests
    {
        [Test]
        public void KeyResolvesToItsText()
        {
            Assert.That(StringResources.protocol_failed_to_connect, Is.EqualTo("Failed to connect"));
            Assert.That(StringResources.ResourceManager.GetString("PageNoOfTotalPagesFmt"), Is.EqualTo("Page no of total pages: {0}, {1}"));
        }
    }
}
