/*
 * Pins down which DialogResult values IsPositive treats as positive. Ok and Yes give true, while
 * No and both button-selected results give false.
 */
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class DialogResultExtensionsTests
    {
        [TestCase(DialogResult.Ok)]
        [TestCase(DialogResult.Yes)]
        public void IsPositive_CheckForPositiveValues_ReturnsTrue(DialogResult dialogResult) =>
            Assert.IsTrue(DialogResultExtensions.IsPositive(dialogResult));

        /// <summary>
        /// A button selection counts as not positive even though the user pressed a button.
        /// </summary>
        [TestCase(DialogResult.No)]
        [TestCase(DialogResult.ButtonOneSelected)]
        [TestCase(DialogResult.ButtonTwoSelected)]
        public void IsPositive_CheckForOtherValues_ReturnsFalse(DialogResult dialogResult) =>
            Assert.IsFalse(DialogResultExtensions.IsPositive(dialogResult));
    }
}
