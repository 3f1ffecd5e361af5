/*
 * Tests the ToErrorMessage extension on SwitchToPlayerError: an undefined value must throw, and
 * each listed member must map to a message and a title that are neither empty nor whitespace.
 */
using Ralmetra.Extensions;
using Ralmetra.Viewer;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions;

[TestFixture]
public class SwitchToPlayerErrorExtensionsTests
{
    [Test]
    public void ToErrorMessage_InvalidEnumValue_ThrowsArgumentOutOfRangeException() =>
        Assert.Throws<ArgumentOutOfRangeException>(
            () => ((SwitchToPlayerError)999).ToErrorMessage());

    [TestCase(SwitchToPlayerError.AudioPlayerIsBusy)]
    [TestCase(SwitchToPlayerError.GettingPlayerMetadataFailed)]
    [TestCase(SwitchToPlayerError.NoNetworkConnection)]
    [TestCase(SwitchToPlayerError.AudioPlaybackStartingFailed)]
    [TestCase(SwitchToPlayerError.Unknown)]
    public void ToErrorMessage_ValidEnumValue_ReturnsNonEmptyStrings(
        SwitchToPlayerError switchToPlayerError)
    {
        var (message, title) = switchToPlayerError.ToErrorMessage();
        Assert.IsFalse(string.IsNullOrWhiteSpace(message));
        Assert.IsFalse(string.IsNullOrWhiteSpace(title));
    }
}
