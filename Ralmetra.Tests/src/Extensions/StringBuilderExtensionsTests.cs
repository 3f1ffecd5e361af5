/*
 * Tests for StringBuilderExtensions.RemoveSoftHyphens, which edits the builder in place: a null
 * builder must throw, text without soft hyphens must stay the same, and HTML-encoded soft hyphens
 * must be removed.
 */
namespace Ralmetra.Tests.Extensions
{
    using System;
    using System.Text;
    using Ralmetra.Extensions;

    [TestFixture]
    public class StringBuilderExtensionsTests
    {
        [Test]
        public void RemoveSoftHyphens_ThrowsArgumentNullException_WhenStringBuilderIsNull()
        {
            // Arrange
            // Act
            // Assert
            Assert.Throws<ArgumentNullException>(() => StringBuilderExtensions.RemoveSoftHyphens(null!));
        }

        /// <summary>
        /// The result is read back from the same builder, since the method changes it rather than
        /// returning new text.
        /// </summary>
        [Test]
        public void RemoveSoftHyphens_DoesNothing_WhenNoSoftHyphensPresent()
        {
            // Arrange
            var sb = new StringBuilder("Test string without soft hyphens.");

            // Act
            sb.RemoveSoftHyphens();

            // Assert
            Assert.AreEqual("Test string without soft hyphens.", sb.ToString());
        }
        
        [Test]
        public void RemoveSoftHyphens_RemovesHtmlEncodedSoftHyphens_FromStringBuilder()
        {
            // Arrange
            var sb = new StringBuilder("Html&#173; encoded&#xAD; soft&shy; hyphens.");

            // Act
            sb.RemoveSoftHyphens();

            // Assert
            Assert.AreEqual("Html encoded soft hyphens.", sb.ToString());
        }
    }
}
