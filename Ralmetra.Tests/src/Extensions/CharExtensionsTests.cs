/*
 * Checks which single characters the extension counts as ordinary inside a URI. Letters, digits
 * and the signs . , ? ! = pass, while / - & # are rejected.
 */
using Ralmetra.Extensions;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class CharExtensionsTests
    {
        /// <summary>
        /// Both ends of the letter ranges, in both cases, and of the digit range are sampled.
        /// </summary>
        [TestCase('a')]
        [TestCase('A')]
        [TestCase('z')]
        [TestCase('Z')]
        [TestCase('0')]
        [TestCase('9')]
        [TestCase('.')]
        [TestCase(',')]
        [TestCase('?')]
        [TestCase('!')]
        [TestCase('=')]
        public void IsRegularCharInUri_CharIsLetterNumberOrCommonSign_ReturnsTrue(char inputChar) =>
            Assert.IsTrue(inputChar.IsRegularCharInUri());

        [TestCase('/')]
        [TestCase('-')]
        [TestCase('&')]
        [TestCase('#')]
        public void IsRegularCharInUri_CharContainsUrlSpecificSign_ReturnsFalse(char inputChar) =>
            Assert.IsFalse(inputChar.IsRegularCharInUri());
    }
}
