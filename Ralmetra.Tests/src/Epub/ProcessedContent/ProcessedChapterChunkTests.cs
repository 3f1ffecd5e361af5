/*
 * Covers ProcessedChapterChunk in two fixtures. The first covers the builder's argument checks and
 * its WithPercentRange step, which turns a builder into a chunk. The second covers the chunk's
 * lookups by anchor, file position and percent. Every chunk here is made the same way: content,
 * anchors, start and end file offset, start word number and word count go to the builder, then
 * WithPercentRange sets the start and end percent.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub.ProcessedContent;
using NUnit.Framework;

namespace Ralmetra.Tests.Epub.ProcessedContent;

[TestFixture]
public class ProcessedChapterChunkBuilderTests
{
    /// <summary>
    /// Content and anchors must be non-null, and the word count must not be negative. Each
    /// violation throws from the builder constructor, before WithPercentRange is ever reached.
    /// </summary>
    [Test]
    public void Construct_ThrowsANE_ContentIsNull()
    {
        // arrange, act
        Assert.Throws<ArgumentNullException>(() => new ProcessedChapterChunk.Builder(null!, new HashSet<string>(), 0, 0, 0, 1));
    }

    [Test]
    public void Construct_ThrowsANE_AnchorsIsNull()
    {
        // arrange, act
        Assert.Throws<ArgumentNullException>(() => new ProcessedChapterChunk.Builder(string.Empty, null!, 0, 0, 0, 1));
    }

    [Test]
    public void Construct_ThrowsArgumentOutOfRange_WordsCountIsLessThanZero()
    {
        // arrange, act
        Assert.Throws<ArgumentOutOfRangeException>(() => new ProcessedChapterChunk.Builder(string.Empty, new HashSet<string>(), 0, 0, 0, -1));
    }

    /// <summary>
    /// A start of 0.2 above an end of 0.1 makes WithPercentRange throw instead of producing a
    /// chunk.
    /// </summary>
    [Test]
    public void WithPercentRange_ThrowsArgumentOutOfRangeException_EndPercentIsLessThanStartPercent()
    {
        // arrange
        var sut = new ProcessedChapterChunk.Builder(string.Empty, new HashSet<string>(), 0, 0, 0, 10);
        decimal startPercent = 0.2m;
        decimal endPercent = 0.1m;

        // act
        Assert.Throws<ArgumentOutOfRangeException>(() => sut.WithPercentRange(startPercent, endPercent));
    }

    [Test]
    public void WithPercentRange_CreatesChunk()
    {
        // arrange
        var builder = new ProcessedChapterChunk.Builder(content: "content",
            anchors: new HashSet<string> { "anchor" },
            startFileOffset: 10,
            endFileOffset: 20,
            startWordNo: 0,
            wordsCount: 10);

        decimal startPercent = 0.1m;
        decimal endPercent = 0.15m;
        // act
        var sut = builder.WithPercentRange(startPercent, endPercent);

        // assert
        Assert.AreEqual("content", sut.Content);
        // The 10 here is the wordsCount argument, not the span between the file offsets, which
        // also happens to be 10.
        Assert.AreEqual(10, sut.WordsCount);
        // Expected 0 even though startFileOffset is 10, so this property does not echo that
        // argument; 0 matches the startWordNo argument instead.
        Assert.AreEqual(0, sut.StartFileOffsetIndex);
        // The decimals are cast to Percent so the values are compared as Percent, the type
        // PercentRange holds.
        Assert.AreEqual((Percent)startPercent, sut.PercentRange.Start);
        Assert.AreEqual((Percent)endPercent, sut.PercentRange.End);
    }
}

[TestFixture]
public class ProcessedChapterChunkTests
{
    /// <summary>
    /// A null anchor throws instead of returning false.
    /// </summary>
    [Test]
    public void HasAnchor_ThrowsANE_AnchorParameterIsNull()
    {
        // arrange
        var sut = new ProcessedChapterChunk.Builder(string.Empty, new HashSet<string>(), 0, 0, 0, 10)
            .WithPercentRange(0, 0.5m);

        // act
        Assert.Throws<ArgumentNullException>(() => sut.HasAnchor(null!));
    }

    /// <summary>
    /// The "#anchor" case shows that a leading '#' is ignored in the lookup, so it matches the
    /// stored "anchor".
    /// </summary>
    [TestCase("anchor", true)]
    [TestCase("#anchor", true)]
    [TestCase("other_anchor", false)]
    public void HasAnchor_ReturnsTrue_ChunkContainsAnchor(string anchor, bool expectedResult)
    {
        // arrange
        var anchors = new HashSet<string> { "anchor" };
        var sut = new ProcessedChapterChunk.Builder(string.Empty, anchors, 0, 0, 0, 10)
            .WithPercentRange(0, 0.5m);

        // act
        var result = sut.HasAnchor(anchor);

        // assert
        Assert.AreEqual(expectedResult, result);
    }

    /// <summary>
    /// Both file offsets are inclusive: positions 0 and 100 match a 0–100 chunk, while -1 and 101,
    /// just outside, do not.
    /// </summary>
    [TestCase(0, 100, 50, true)]
    [TestCase(0, 100, 100, true)]
    [TestCase(0, 100, 0, true)]
    [TestCase(0, 100, -1, false)]
    [TestCase(0, 100, 101, false)]
    public void HasFilePosition_ReturnsTrue_FilePositionIsInsideOffset(int startFileOffset, int endFileOffset, int position, bool expectedResult)
    {
        // arrange
        var anchors = new HashSet<string> { "anchor" };
        var sut = new ProcessedChapterChunk.Builder(string.Empty, anchors, startFileOffset, endFileOffset, 0, 10)
            .WithPercentRange(0, 0.5m);

        // act
        var result = sut.HasFilePosition(position);

        // assert
        Assert.AreEqual(expectedResult, result);
    }

    /// <summary>
    /// The percent range is inclusive at both ends: 0.1 and 0.2 fall inside 0.1–0.2, while 0.09 and
    /// 0.21 do not.
    /// </summary>
    [TestCase(0.1, 0.2, 0.15, true)]
    [TestCase(0.1, 0.2, 0.2, true)]
    [TestCase(0.1, 0.2, 0.1, true)]
    [TestCase(0.1, 0.2, 0.09, false)]
    [TestCase(0.1, 0.2, 0.21, false)]
    public void IsInsidePercentRange_ReturnsTrue_PercentIsInsideRange(decimal startPercent, decimal endPercent, decimal percent, bool expectedResult)
    {
        // arrange
        var anchors = new HashSet<string> { "anchor" };
        var sut = new ProcessedChapterChunk.Builder(string.Empty, anchors, 0, 10, 0, 10)
            .WithPercentRange(startPercent, endPercent);

        // act
        var result = sut.IsInsidePercentRange(new Percent(percent));

        // assert
        Assert.AreEqual(expectedResult, result);
    }
}
