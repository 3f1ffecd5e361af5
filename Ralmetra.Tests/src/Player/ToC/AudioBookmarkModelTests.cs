/*
 * Unit tests that give an AudioBookmarkModel a mocked bookmark whose name holds a title, then ",
 * ", then a timestamp. They check how the model splits that name into Title and
 * LocationInPublication, and that a null bookmark is rejected.
 */
using System;
using Ralmetra.Mobile.Db.Publications.Models;

using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Player.Toc;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Player.ToC;

[TestFixture]
public class AudioBookmarkModelTests
{
    /// <summary>
    /// Per these cases, a \n or \r inside the title becomes one space, and text before ", " is kept
    /// as is, so a line break before the comma leaves a trailing space.
    /// </summary>
    [TestCase("Bookmark title, 00:00:00", "Bookmark title")]
    [TestCase("Bookmark\ntitle, 00:00:00", "Bookmark title")]
    [TestCase("Bookmark\rtitle, 00:00:00", "Bookmark title")]
    [TestCase("Bookmark title\n, 00:00:00", "Bookmark title ")]
    public void AudioBookmarkModel_Title_TitleIsProperlyFormatted(string name, string expectedResult){
        var model = new AudioBookmarkModel(CreatePublicationMock(name).Object);

        Assert.AreEqual(expectedResult, model.Title);
    }

    /// <summary>
    /// Every variant gives the part after ", " prefixed with " - ", so line breaks in the title
    /// never affect the location.
    /// </summary>
    [TestCase("Bookmark title, 00:00:00", " - 00:00:00")]
    [TestCase("Bookmark\ntitle, 00:00:00", " - 00:00:00")]
    [TestCase("Bookmark\rtitle, 00:00:00", " - 00:00:00")]
    [TestCase("Bookmark title\n, 00:00:00", " - 00:00:00")]
    public void Bookmark_WhenIsEbook_AudioLocation_AudioLocationIsProperlyFormated(string name, string expectedResult)
    {
        var model = new AudioBookmarkModel(CreatePublicationMock(name).Object);

        Assert.AreEqual(expectedResult, model.LocationInPublication);
    }

    [Test]
    public void Bookmark_ThrowsArgumentNullException_WhenBookmarkIsNull()
    {
        Assert.Throws<ArgumentNullException>(() => 
            new AudioBookmarkModel(null));;
    }

    private static Mock<IBookmark> CreatePublicationMock(string name)
    {
        var audiobook = new Mock<IAudiobook>();

        // It.IsAny<T>() outside a matcher returns default(T), so these getters only supply default
        // values.
        audiobook
            .SetupGet(x => x.LocalId)
            .Returns(It.IsAny<Guid>());

        audiobook
            .SetupGet(x => x.IsAudio)
            .Returns(true);

        var bookmark = new Mock<IBookmark>();

        bookmark
            .SetupGet(x => x.LocalId)
            .Returns(It.IsAny<Guid>());

        bookmark
            .SetupGet(x => x.CreatedDate)
            .Returns(It.IsAny<DateTimeOffset>());

        bookmark
            .SetupGet(x => x.TextStart)
            .Returns(It.IsAny<long>());

        bookmark
            .SetupGet(x => x.Publication)
            .Returns(audiobook.Object);

        // Wrapping in Option.Some means the model always receives a present name here.
        bookmark
            .SetupGet(x => x.Name)
            .Returns(Option.Some(name));

        return bookmark;
    }
}
