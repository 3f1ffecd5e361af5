/*
 * Tests the car-mode check on audio settings, which combines a connection callback from the caller
 * with the AutomaticCarView and PreferredView settings. A new strict mock is built before each
 * test, so every setting the extension reads must be set up or the call throws. A null settings
 * object and a null callback are each expected to raise ArgumentNullException.
 */
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class AudioSettingsExtensionsTests
    {
        /// <summary>
        /// Because the mock is strict and the null-callback test sets nothing up, that test passes
        /// only if the guard throws before any setting is read.
        /// </summary>
        private Mock<IAudioSettings> _audioSettings = null!;

        [SetUp]
        public void Setup()
        {
            _audioSettings = new Mock<IAudioSettings>(MockBehavior.Strict);
        }
        
        [Test]
        public void IsInCarMode_ThrowsANE_SettingsAreNull() =>
            Assert.Throws<ArgumentNullException>(() => AudioSettingsExtensions.IsInCarMode(null!, () => false));

        [Test]
        public void IsInCarMode_ThrowsANE_IsCarConnectedIsNull() =>
            Assert.Throws<ArgumentNullException>(() => _audioSettings.Object.IsInCarMode(null!));

        /// <summary>
        /// An AudioPlayer view always gives true. With EBook, the result is true only when the car
        /// is connected and automatic car view is on, so (true, false, EBook) gives false.
        /// </summary>
        [TestCase(true, true, PreferredPlayerView.AudioPlayer, true)]
        [TestCase(false, true, PreferredPlayerView.AudioPlayer, true)]
        [TestCase(true, false, PreferredPlayerView.AudioPlayer, true)]
        [TestCase(false, false, PreferredPlayerView.AudioPlayer, true)]
        [TestCase(true, true, PreferredPlayerView.EBook, true)]
        [TestCase(false, true, PreferredPlayerView.EBook, false)]
        [TestCase(true, false, PreferredPlayerView.EBook, false)]
        [TestCase(false, false, PreferredPlayerView.EBook, false)]
        public void IsInCarMode_ReturnsValidValue(
            bool isCarConnected,
            bool automaticCarView,
            PreferredPlayerView preferredView,
            bool expected)
        {
            _audioSettings
                .Setup(x => x.AutomaticCarView)
                .Returns(automaticCarView);

            _audioSettings
                .Setup(x => x.PreferredView)
                .Returns(preferredView);

            var result = _audioSettings.Object.IsInCarMode(() => isCarConnected);
            
            Assert.AreEqual(expected, result);
        }
    }
}
