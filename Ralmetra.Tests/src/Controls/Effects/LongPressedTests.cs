/*
 * Checks that LongPressed's static long-press and short-press command helpers throw
 * ArgumentNullException when given a null Element.
 */
using Ralmetra.Controls.Effects;
using Microsoft.Maui.Controls;
using NUnit.Framework;
using System;

namespace Ralmetra.Tests.Controls.Effects
{
    [TestFixture]
    public class LongPressedTests
    {
        [Test]
        public void ExecuteLongPressCommand_GivenNull_ThrowArgumentNullException()
        {
            // The cast gives the null literal the Element type the helper is called with.
            Assert.Throws<ArgumentNullException>(() => LongPressed.ExecuteLongPressCommand((Element)null!));
        }

        [Test]
        public void ExecuteShortPressCommand_GivenNull_ThrowArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => LongPressed.ExecuteShortPressCommand((Element)null!));
        }
    }
}
