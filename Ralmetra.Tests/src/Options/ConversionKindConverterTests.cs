/*
 * Checks that ToLocalizableResourceName returns each ConversionKind member's own name as the
 * resource key.
 */
using Ralmetra.Mobile.UI.Options.Visibility3;
using NUnit.Framework;

namespace Ralmetra.Tests.Options
{
    [TestFixture]
    public class ConversionKindConverterTests
    {
        [Test]
        [TestCase(ConversionKind.ChangeParagraphToSpaces, nameof(ConversionKind.ChangeParagraphToSpaces))]
        [TestCase(ConversionKind.FixFontSize, "FixFontSize")]
        public void Convert_Is_ResourceName(ConversionKind kind, string name)
        {
            Assert.That(kind.ToLocalizableResourceName(), Is.EqualTo(name));
        }
    }
}
