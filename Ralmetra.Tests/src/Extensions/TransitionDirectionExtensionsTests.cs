/*
 * Tests IsHorizontalKind on three TransitionDirection values: Vertical must give false, while
 * Horizontal and AlwaysRight must give true.
 */
using Ralmetra.Controls;
using Ralmetra.Extensions;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class TransitionDirectionExtensionsTests
    {
        [Test]
        public void IsHorizontalKind_ReturnsFalse_WhenTransitionDirectionIsVertical() =>
            Assert.IsFalse(TransitionDirection.Vertical.IsHorizontalKind());

        [Test]
        public void IsHorizontalKind_ReturnsTrue_WhenTransitionDirectionIsHorizontal() =>
            Assert.IsTrue(TransitionDirection.Horizontal.IsHorizontalKind());

        /// <summary>
        /// AlwaysRight is expected to count as horizontal alongside Horizontal itself.
        /// </summary>
        [Test]
        public void IsHorizontalKind_ReturnsTrue_WhenTransitionDirectionIsAlwaysRight() =>
            Assert.IsTrue(TransitionDirection.AlwaysRight.IsHorizontalKind());
    }
}
