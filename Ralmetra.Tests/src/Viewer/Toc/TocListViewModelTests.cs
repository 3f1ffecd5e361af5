/*
 * Tests TocListViewModel: its state after construction, setting CurrentlyRead, replacing Items
 * through Update, the change notification from ForceReload and publishing on the selection stream.
 * Each test builds the view model directly from a view mode and an optional current item, and the
 * only mock is a chapter.
 */
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Viewer.Toc;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Viewer.Toc;

[TestFixture]
public class TocListViewModelTests
{
    [Test]
    public void Ctor_ShouldInitializeProperties()
    {
        // Arrange & Act
        var sut = new TocListViewModel(ViewerMode.Day, Option.None<ViewerTocItemModel>());

        // Assert
        Assert.Multiple(() =>
        {
            Assert.AreEqual(ViewerMode.Day, sut.Mode);
            Assert.IsFalse(sut.CurrentlyRead.HasValue);
            Assert.IsEmpty(sut.Items);
        });
    }
    
    /// <summary>
    /// CurrentlyRead is set by an object initializer, which runs after the constructor has received
    /// None.
    /// </summary>
    [Test]
    public void TocListViewModel_SettingCurrentlyRead_PropertyIsSet()
    {
        // Arrange
        var init = CreateTocItemModel();
        
        // Act
        var sut = new TocListViewModel(ViewerMode.Day, Option.None<ViewerTocItemModel>())
        {
            CurrentlyRead = init
        };

        // Assert
        Assert.AreEqual(init, sut.CurrentlyRead);
    }

    [Test]
    public void Update_CallMethod_ItemsAreUpdated()
    {
        // Arrange
        var init = CreateTocItemModel();
        var sut = new TocListViewModel(ViewerMode.Day, Option.None<ViewerTocItemModel>());
        
        // Act
        var initialItems = sut.Items.ToList();
        sut.Update(init.AsEnumerable());

        // Assert
        Assert.Multiple(() =>
        {
            Assert.IsEmpty(initialItems);
            Assert.IsNotEmpty(sut.Items);
        });
    }
    
    [Test]
    public void ForceReload_CallMethod_PropertyCurrentlyReadIsUpdated()
    {
        // Arrange
        var wasPublished = false;
        var initial = CreateTocItemModel();
        var sut = new TocListViewModel(ViewerMode.Day, initial);
        // The test subscribes to CurrentlyRead changes before ForceReload and expects a
        // publication, while the value stays the same item that was passed to the constructor.
        using var _ = sut.ObserveForChange(x => x.CurrentlyRead, true)
            .Subscribe(_ => wasPublished = true);

        // Act
        sut.ForceReload();

        // Assert
        Assert.Multiple(() =>
        {
            Assert.IsTrue(wasPublished);
            Assert.AreEqual(initial, sut.CurrentlyRead);
        });
    }
    
    [Test]
    public void ItemSelectedCommand_ItemChanged_PublishesEventOnItemSelectedStream()
    {
        var wasPublished = false;
        var initial = CreateTocItemModel();
        var sut = new TocListViewModel(ViewerMode.Day, initial);

        using var _ = sut.ItemSelectedStream.Subscribe(_ => wasPublished = true);

        // ValueOrFailure unwraps the Option and would throw on None, but the helper always returns
        // Some here.
        sut.ItemSelectedCommand.Execute(initial.ValueOrFailure());
        Assert.IsTrue(wasPublished);
    }

    private static Option<ViewerTocItemModel> CreateTocItemModel()
    {
        var chapterMock = new Mock<IChapter>();
        // SpineIndex 1 is the only setup on the chapter, and the TocItem is default-constructed.
        chapterMock.Setup(x => x.SpineIndex).Returns(1);

        // SomeNotNull yields Some because the newly built model is never null.
        return new ViewerTocItemModel(new TocItem(), chapterMock.Object).SomeNotNull();
    }
}
