/*
 * Checks the player view state through its public members: the Default instance, the WithLoading
 * and WithDownloadState methods, the derived IsToggleVisible flag, and value equality with its
 * hash code. Each test starts from PlayerViewState.Default and builds variants by chaining With
 * calls. Several variants are built from one shared starting value and are then expected to
 * differ, so the With methods must return a state that reflects their argument without changing
 * the state they were called on. The download part is a PlayerDownloadState, changed through its
 * own WithDownloading. The assertions treat two view states as equal exactly when their loading
 * flag and download state match.
 */
using Ralmetra.Player;
using NUnit.Framework;

namespace Ralmetra.Tests.Player
{
    [TestFixture]
    public class PlayerViewStateTests
    {
        [Test]
        public void Default_ShouldCreateDefaultState()
        {
            // Act
            var state = PlayerViewState.Default;

            // Assert
            Assert.IsFalse(state.IsLoading);
            // A freshly created default state is expected to show the toggle and to carry the
            // default download state.
            Assert.IsTrue(state.IsToggleVisible);
            Assert.AreEqual(state.DownloadState, PlayerDownloadState.Default);
        }

        /// <summary>
        /// Both values are run, so a WithLoading that ignored its argument and kept the default
        /// false would still fail on the true case.
        /// </summary>
        [TestCase(true)]
        [TestCase(false)]
        public void WithLoading_ShouldCreateExpectedState(bool isLoading)
        {
            // Act
            var state = PlayerViewState.Default.WithLoading(isLoading);

            // Assert
            Assert.AreEqual(isLoading, state.IsLoading);
        }

        /// <summary>
        /// The toggle is never set directly; the test only arranges loading false and downloading
        /// false and then reads the derived flag.
        /// </summary>
        [Test]
        public void IsToggleVisible_ShouldBeTrue_WhenItIsNotLoadingAndNotDownloading()
        {
            // Arrange
            var playerViewState = PlayerViewState.Default
                .WithLoading(false);

            // Act
            var expectedPlayerViewState = playerViewState.WithDownloadState(playerViewState.DownloadState.WithDownloading(false));

            // Assert
            Assert.IsTrue(expectedPlayerViewState.IsToggleVisible);
        }

        /// <summary>
        /// These are three of the four combinations, and the missing (false, false) is the visible
        /// case above, so together they pin the rule: visible only when neither loading nor
        /// downloading.
        /// </summary>
        [TestCase(false, true)]
        [TestCase(true, false)]
        [TestCase(true, true)]
        public void IsToggleVisible_ShouldBeFalse_WhenItIsLoadingOrDownloading(bool isLoading, bool isDownloading)
        {
            // Arrange
            var playerViewState = PlayerViewState.Default
                .WithLoading(isLoading);

            // Act
            var expectedPlayerViewState = playerViewState.WithDownloadState(playerViewState.DownloadState.WithDownloading(isDownloading));

            // Assert
            Assert.IsFalse(expectedPlayerViewState.IsToggleVisible);
        }

        [Test]
        public void Equals_ShouldReturnFalse_WhenArgIsNull()
        {
            // Equals(object) must accept null without throwing and report false.
            Assert.IsFalse(PlayerViewState.Default.Equals(null));
        }


        /// <summary>
        /// An empty string, an int and a double are boxed to object, so the type check in Equals is
        /// exercised rather than any field comparison.
        /// </summary>
        [TestCase("")]
        [TestCase(12)]
        [TestCase(12.0)]
        public void Equals_ShouldReturnFalse_WHenArgIsDifferentType(object arg)
        {
            Assert.IsFalse(PlayerViewState.Default.Equals(arg));
        }

        [Test]
        public void Equals_ShouldReturnFalse_WhenLoadingIsDifferent()
        {
            // Arrange
            var initialState = PlayerViewState.Default;
            // Both states come from the same start value, so the loading flag is their only
            // difference; the first assertion confirms that before equality is checked.
            var firstState = initialState.WithLoading(false);
            var secondState = initialState.WithLoading(true);

            // Assert
            Assert.AreNotEqual(firstState.IsLoading, secondState.IsLoading);
            // Equality is checked in both directions to require symmetry.
            Assert.IsFalse(firstState.Equals(secondState));
            Assert.IsFalse(secondState.Equals(firstState));
        }

        [Test]
        public void Equals_ShouldReturnFalse_WhenDownloadStateIsDifferent()
        {
            // Arrange
            var initialState = PlayerViewState.Default;
            // Only the download part differs here, through WithDownloading, while loading keeps
            // its default.
            var firstState = initialState.WithDownloadState(PlayerDownloadState.Default.WithDownloading(false));
            var secondState = initialState.WithDownloadState(PlayerDownloadState.Default.WithDownloading(true));

            Assert.IsFalse(firstState.Equals(secondState));
            Assert.IsFalse(secondState.Equals(firstState));
        }

        [Test]
        public void Equals_ShouldReturnTrue_WhenObjectsHasEqualProperties()
        {
            // Arrange
            var initialState = PlayerViewState.Default;
            // Two states built separately from identical inputs must compare equal, so Equals has
            // to compare values and not references.
            var firstState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default);
            var secondState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default);

            // Assert
            Assert.AreEqual(firstState.IsLoading, secondState.IsLoading);
            Assert.AreEqual(firstState.IsToggleVisible, secondState.IsToggleVisible);
            Assert.AreEqual(firstState.DownloadState, secondState.DownloadState);
            Assert.IsTrue(firstState.Equals(secondState));
            Assert.IsTrue(secondState.Equals(firstState));
        }

        [Test]
        public void GetHashCode_ShouldReturnDifferentNumber_WhenObjectsAreNotEqual()
        {
            // Arrange
            var initialState = PlayerViewState.Default;
            // All four loading and downloading combinations are built, and every one of the six
            // pairs is checked.
            var firstState = initialState.WithLoading(false).WithDownloadState(PlayerDownloadState.Default.WithDownloading(false));
            var secondState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default.WithDownloading(false));
            var thirdState = initialState.WithLoading(false).WithDownloadState(PlayerDownloadState.Default.WithDownloading(true));
            var forthState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default.WithDownloading(true));

            // Assert
            Assert.AreNotEqual(firstState, secondState);
            Assert.AreNotEqual(firstState, thirdState);
            Assert.AreNotEqual(firstState, forthState);
            Assert.AreNotEqual(secondState, thirdState);
            Assert.AreNotEqual(secondState, forthState);
            Assert.AreNotEqual(thirdState, forthState);

            // Each pair must get a distinct hash code, which is stricter than the general hash
            // contract; a way of combining the two flags that collides for any of these four
            // inputs fails here.
            Assert.AreNotEqual(firstState.GetHashCode(), secondState.GetHashCode());
            Assert.AreNotEqual(firstState.GetHashCode(), thirdState.GetHashCode());
            Assert.AreNotEqual(firstState.GetHashCode(), forthState.GetHashCode());
            Assert.AreNotEqual(secondState.GetHashCode(), thirdState.GetHashCode());
            Assert.AreNotEqual(secondState.GetHashCode(), forthState.GetHashCode());
            Assert.AreNotEqual(thirdState.GetHashCode(), forthState.GetHashCode());
        }

        [Test]
        public void GetHashCode_ShouldReturnTheSameNumber_WhenObjectsAreEqual()
        {
            // Arrange
            var initialState = PlayerViewState.Default;
            var firstState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default);
            var secondState = initialState.WithLoading(true).WithDownloadState(PlayerDownloadState.Default);

            // Assert
            Assert.AreEqual(firstState, secondState);
            // Equal states must give equal hash codes, as required for use as dictionary keys or
            // in hash sets.
            Assert.AreEqual(firstState.GetHashCode(), secondState.GetHashCode());
        }
    }
}
