/*
 * Tests for PlayerDownloadState, a value that starts from Default and is derived through
 * WithDownloading and WithAudioDownloadError. The tests check that Default is not downloading and
 * has no error, and that each With method yields a state reporting the value it was given. They
 * also check that Equals and GetHashCode compare IsDownloading and Error together, in both
 * directions.
 */
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Player;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Player;

[TestFixture]
public class PlayerDownloadStateTests
{
    /// <summary>
    /// Test case source with no error and one NoNetworkError; it is static because NUnit reads
    /// TestCaseSource members by name without a fixture instance.
    /// </summary>
    private static Option<AudioDownloadError>[] _downloadErrorSource =
    {
        Option.None<AudioDownloadError>(),
        OptionExtensions.Some<AudioDownloadError>(AudioDownloadError.NoNetworkError),
    };

    [Test]
    public void Default_ShouldCreateDefaultState()
    {
        // Arrange
        var sut = PlayerDownloadState.Default;

        // Assert
        Assert.IsFalse(sut.IsDownloading);
        // Error is an Option, so the default state holds None, not a null.
        Assert.IsFalse(sut.Error.HasValue);
    }

    [TestCase(false)]
    [TestCase(true)]
    public void WithLoading_ShouldCreateExpectedState(bool isDownloading)
    {
        // Arrange
        var sut = PlayerDownloadState
                  .Default
                  .WithDownloading(isDownloading);

        // Assert
        Assert.AreEqual(isDownloading, sut.IsDownloading);
    }

    [Test]
    [TestCaseSource(nameof(_downloadErrorSource))]
    public void WithAudioDownloadError_ShouldCreateExpectedState(Option<AudioDownloadError> error)
    {
        // Arrange
        var sut = PlayerDownloadState
                  .Default
                  .WithAudioDownloadError(error);

        // Assert
        Assert.AreEqual(error, sut.Error);
    }

    [Test]
    public void Equals_ShouldReturnFalse_WhenArgIsNull()
    {
        // Equals with null returns false instead of throwing.
        Assert.IsFalse(PlayerDownloadState.Default.Equals(null));
    }

    /// <summary>
    /// A string, an int and a double: any argument that is not a PlayerDownloadState compares
    /// unequal.
    /// </summary>
    [TestCase("")]
    [TestCase(12)]
    [TestCase(12.0)]
    public void Equals_ShouldReturnFalse_WhenArgIsDifferentType(object arg)
    {
        Assert.IsFalse(PlayerDownloadState.Default.Equals(arg));
    }

    [Test]
    public void Equals_ShouldReturnFalse_WhenDownloadingIsDifferent()
    {
        var def = PlayerDownloadState.Default;
        var actual1 = def.WithDownloading(false);
        var actual2 = def.WithDownloading(true);

        // Guards the test's premise that the two states really differ in IsDownloading.
        Assert.AreNotEqual(actual1.IsDownloading, actual2.IsDownloading);
        // Both directions are checked, so Equals must be symmetric.
        Assert.IsFalse(actual1.Equals(actual2));
        Assert.IsFalse(actual2.Equals(actual1));
    }

    [Test]
    public void Equals_ShouldReturnFalse_WhenAudioDownloadErrorIsDifferent()
    {
        var def = PlayerDownloadState.Default;
        // Some(AlreadyDownloadedError) against None: a present error and a missing one must
        // compare unequal.
        var actual1 = def.WithAudioDownloadError(OptionExtensions.Some<AudioDownloadError>(AudioDownloadError.AlreadyDownloadedError));
        var actual2 = def.WithAudioDownloadError(Option.None<AudioDownloadError>());

        Assert.IsFalse(actual1.Equals(actual2));
        Assert.IsFalse(actual2.Equals(actual1));
    }

    [Test]
    public void Equals_ShouldReturnTrue_WhenObjectsHasEqualProperties()
    {
        var def = PlayerDownloadState.Default;
        // Two states built separately with the same values must be equal, so equality goes by
        // values and not by reference.
        var actual1 = def
                      .WithDownloading(true)
                      .WithAudioDownloadError(Option.None<AudioDownloadError>());
        var actual2 = def
                      .WithDownloading(true)
                      .WithAudioDownloadError(Option.None<AudioDownloadError>());

        Assert.AreEqual(actual1.IsDownloading, actual2.IsDownloading);
        Assert.AreEqual(actual1.Error, actual2.Error);
        Assert.IsTrue(actual1.Equals(actual2));
        Assert.IsTrue(actual2.Equals(actual1));
    }

    /// <summary>
    /// Covers all four combinations of IsDownloading (false, true) and Error (None,
    /// Some(NoNetworkError)).
    /// </summary>
    [Test]
    public void GetHashCode_ShouldReturnDifferentNumber_WhenObjectsAreNotEqual()
    {
        var def = PlayerDownloadState.Default;
        var actual1 = def
                      .WithDownloading(false)
                      .WithAudioDownloadError(Option.None<AudioDownloadError>());
        var actual2 = def
                      .WithDownloading(true)
                      .WithAudioDownloadError(Option.None<AudioDownloadError>());
        var actual3 = def
                      .WithDownloading(false)
                      .WithAudioDownloadError(Option.Some(AudioDownloadError.NoNetworkError));
        var actual4 = def
                      .WithDownloading(true)
                      .WithAudioDownloadError(Option.Some(AudioDownloadError.NoNetworkError));
        
        // AreNotEqual goes through Equals, so each of the six pairs must compare unequal.
        Assert.AreNotEqual(actual1, actual2);
        Assert.AreNotEqual(actual1, actual3);
        Assert.AreNotEqual(actual1, actual4);
        Assert.AreNotEqual(actual2, actual3);
        Assert.AreNotEqual(actual2, actual4);
        Assert.AreNotEqual(actual3, actual4);

        // The test requires distinct hash codes for each of these four states, so changing the
        // hash must keep them apart.
        Assert.AreNotEqual(actual1.GetHashCode(), actual2.GetHashCode());
        Assert.AreNotEqual(actual1.GetHashCode(), actual3.GetHashCode());
        Assert.AreNotEqual(actual1.GetHashCode(), actual4.GetHashCode());
        Assert.AreNotEqual(actual2.GetHashCode(), actual3.GetHashCode());
        Assert.AreNotEqual(actual2.GetHashCode(), actual4.GetHashCode());
        Assert.AreNotEqual(actual3.GetHashCode(), actual4.GetHashCode());
    }

    [Test]
    public void GetHashCode_ShouldReturnTheSameNumber_WhenObjectsAreEqual()
    {
        var def = PlayerDownloadState.Default;
        // States equal by value must give equal hash codes, as the Equals and GetHashCode contract
        // requires.
        var actual1 = def
                      .WithDownloading(true);
        var actual2 = def
                      .WithDownloading(true);
        
        Assert.AreEqual(actual1, actual2);
        Assert.AreEqual(actual1.GetHashCode(), actual2.GetHashCode());
    }
}
