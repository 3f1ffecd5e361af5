/*
 * Tests ViewerBookPositionHistory as a bounded stack of reading positions. Each test builds a
 * fresh instance around a mocked log service and pushes EpubPosition values. It then checks Count,
 * HasItems, LastPosition, Peek, Pop and the boolean that Push returns. Together the tests require
 * that the count never passes Capacity, that Peek and Pop return the newest position, that an
 * empty history gives Option None, and that pushing the same position twice in a row is refused.
 */
using System;
using Ralmetra.Core.Epub;
using Ralmetra.Viewer;
using Optional;
using Ralmetra.Core.Utils.Client.Log;
using Moq;
using NUnit.Framework;


namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ViewerBookPositionHistoryTests
{
    /// <summary>
    /// Default-constructed fallback for ValueOr. If Peek or Pop returned None, the result would
    /// carry this position instead of chapter 3, position 4, and the assertions would fail.
    /// </summary>
    private readonly EpubPosition _emptyEpubPosition = new ();
    /// <summary>
    /// One mock per fixture instance. SetUp re-applies SetupAllProperties before every test, so any
    /// property the history sets on the log service keeps the value it was given.
    /// </summary>
    private readonly Mock<ILogService> _logService = new();

    [SetUp]
    public void SetUp()
    {
        _logService.SetupAllProperties();
    }

    [Test]
    public void Count_Cannot_Be_Higher_Than_Capacity()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        // Pushes twice Capacity positions, each with distinct chapter and position values. The
        // no-duplicate rule of Push therefore rejects none of them, and only the capacity limit
        // can hold the count down.
        for (var i = 0; i < sut.Capacity * 2; i++)
        {
            sut.Push(new EpubPosition { chapterIndex = (short)i, position = i });
        }

        Assert.AreEqual(sut.Capacity, sut.Count);
    }

    [Test]
    public void HasItems_Is_Updated_When_Stack_Is_Changing()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        Assert.AreEqual(false, sut.HasItems);

        var position = new EpubPosition { chapterIndex = 1, position = 2 };

        sut.Push(position);
        Assert.AreEqual(true, sut.HasItems);

        // Popping the only pushed position must turn HasItems back to false.
        sut.Pop();
        Assert.AreEqual(false, sut.HasItems);
    }

    [Test]
    public void LastPosition_Returns_None_When_Stack_Is_Empty()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        Assert.AreEqual(Option.None<EpubPosition>(), sut.LastPosition);
    }

    [Test]
    public void Peek_Returns_Last_Pushed_Position_When_Stack_Is_Not_Empty()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        var firstPosition = new EpubPosition { chapterIndex = 1, position = 2 };
        sut.Push(firstPosition);

        var secondPosition = new EpubPosition { chapterIndex = 3, position = 4 };
        sut.Push(secondPosition);

        var result = sut.Peek().ValueOr(_emptyEpubPosition);

        Assert.AreEqual(secondPosition.chapterIndex, result.chapterIndex);
        Assert.AreEqual(secondPosition.position, result.position);
    }

    [Test]
    public void Peek_Returns_None_When_Stack_Is_Empty()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        Assert.AreEqual(Option.None<EpubPosition>(), sut.Peek());
    }

    [Test]
    public void Pop_Returns_Last_Pushed_Position_When_Stack_Is_Not_Empty()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        var firstPosition = new EpubPosition { chapterIndex = 1, position = 2 };
        sut.Push(firstPosition);

        var secondPosition = new EpubPosition { chapterIndex = 3, position = 4 };
        sut.Push(secondPosition);

        var result = sut.Pop().ValueOr(_emptyEpubPosition);

        Assert.AreEqual(secondPosition.chapterIndex, result.chapterIndex);
        Assert.AreEqual(secondPosition.position, result.position);
    }

    [Test]
    public void Pop_Called_In_A_Row_Returns_No_More_Than_Capacity_Items()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        for (var i = 0; i < sut.Capacity * 2; i++)
        {
            sut.Push(new EpubPosition { chapterIndex = (short)i, position = i });
        }

        // Drains exactly Capacity items. One more Pop must then return None, which shows that at
        // most Capacity of the 2 × Capacity pushes were kept.
        for (var i = 0; i < sut.Capacity; i++)
        {
            sut.Pop();
        }

        Assert.AreEqual(Option.None<EpubPosition>(), sut.Pop());
    }

    [Test]
    public void Pop_Returns_None_When_Stack_Is_Empty()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        Assert.AreEqual(Option.None<EpubPosition>(), sut.Pop());
    }

    [Test]
    public void Push_Should_Not_Add_Same_Position_Twice_In_A_Row()
    {
        var sut = new ViewerBookPositionHistory(_logService.Object);

        var position = new EpubPosition { chapterIndex = 1, position = 2 };
        Assert.AreEqual(true, sut.Push(position));
        // The same position is pushed again straight after itself. Push returns false, so it is
        // not stored a second time.
        Assert.AreEqual(false, sut.Push(position));
    }
}
