using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Tests.Parts.App;
using Ralmetra.Viewer.Toc;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader's contents panel as its view model binds it.
/// </summary>
public class ViewerTocViewTests
{
    [Test]
    public void ABookmarkRowsDelete_RemovesItsBookmark_AndATabSwitchClosesTheOpenRow()
    {
        UiThread.Install();
        ContainerIniter.Setup();
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Common.IPlatformInfo>(p => p.IsDroid));
        var remove = new Mock<ICommand>();
        remove.Setup(c => c.CanExecute(It.IsAny<object>())).Returns(true);
        var bookmarks = new Mock<IBookmarkListViewModel>();
        bookmarks.Setup(b => b.RemoveTextFragmentCommand).Returns(remove.Object);
        var toc = new Mock<IViewerTocViewModel>();
        toc.Setup(t => t.Tabs).Returns(new IViewerTab[] { bookmarks.Object });
        using var sut = new ViewerTocView { BindingContext = toc.Object };

        var selector = (DataTemplateSelector)sut.FindByName<ParallaxView>("Parallax").ItemTemplate;
        var list = (ViewerListView)selector.SelectTemplate(bookmarks.Object, null).CreateContent();
        list.BindingContext = bookmarks.Object;
        var row = (ViewerTocListItemView)((ViewCell)list.ItemTemplate.CreateContent()).View;
        row.BindingContext = "bookmark";
        var delete = (SwipeItem)row.RightSwipeView.RightItems[0];
        delete.Command.Execute(delete.CommandParameter);
        remove.Verify(c => c.Execute("bookmark"));

        row.RightSwipeView.IsOpen = true;
        UiEvents.SwipeViewCloseAllRequest.Publish();
        Assert.IsFalse(row.RightSwipeView.IsOpen);
    }
}
