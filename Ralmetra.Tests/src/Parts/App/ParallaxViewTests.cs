using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Tests.Parts.App;

public class ParallaxViewTests
{
    [Test]
    public void ShowsTheItemAtCurrentIndexAndFlingsMoveIt()
    {
        UiThread.Install();
        var sut = new ParallaxView
        {
            ItemTemplate = new DataTemplate(() => new Label()),
            ItemsSource = new[] { "a", "b" },
        };

        sut.OnFling(FlingDirection.Left);
        sut.OnFling(FlingDirection.Left);

        Assert.AreEqual(1, sut.CurrentIndex);
        CollectionAssert.AreEqual(new[] { false, true }, sut.Children.Cast<View>().Select(v => v.IsVisible));
        Assert.AreEqual("b", ((View)sut.Children[1]).BindingContext);

        sut.EnableSwipe = false;
        sut.OnFling(FlingDirection.Right);
        Assert.AreEqual(1, sut.CurrentIndex);
    }
}
