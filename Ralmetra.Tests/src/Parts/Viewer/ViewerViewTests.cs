using System.Reactive.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Tests.Parts.App;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader's page as the viewer screen binds it to its view model.
/// </summary>
public class ViewerViewTests
{
    private ViewerJavaScriptProxy _proxy;
    private Mock<IViewerViewModel> _viewModel;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Common.IPlatformInfo>(p => p.IsDroid));
        IoCContainer.Instance.RegisterConstant(Mock.Of<IOnBoardingService>());
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Db.Settings.ISettingsReader>());
        IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.UI.IScreenInfo>(s => s.ScaledSize == new Size(400, 800)));
        _proxy = new ViewerJavaScriptProxy();
        _viewModel = new Mock<IViewerViewModel>();
        _viewModel.Setup(vm => vm.JavaScriptProxy).Returns(_proxy);
        _viewModel.Setup(vm => vm.OnHideTocFinishedCommand).Returns(Mock.Of<System.Windows.Input.ICommand>());
    }

    private static WebView WebViewOf(ViewerView page) => ((Grid)page.Content).Children.OfType<WebView>().Single();

    [Test]
    public void ScriptsOfTheBoundReader_RunInThePagesWebView_UntilItIsUnbound()
    {
        var page = new ViewerView { BindingContext = _viewModel.Object };
        var scripts = new List<string>();
        ((IWebViewController)WebViewOf(page)).EvalRequested += (_, e) => scripts.Add(e.Script);

        _proxy.Eval("document.write('a');");
        page.BindingContext = null;
        _proxy.Eval("document.write('b');");

        CollectionAssert.AreEqual(new[] { "document.write('a');" }, scripts);
    }

    [Test]
    public void TouchesOnTheText_AndThePageScriptsMessages_ReachTheReader()
    {
        var page = new ViewerView { BindingContext = _viewModel.Object };
        var webView = (Ralmetra.Controls.ViewerWebView)WebViewOf(page);

        webView.OnTouchStarted(new Point(30, 40));
        webView.OnTouchFinished(new Point(35, 40));
        webView.OnJavaScriptMessageReceived("{\"selection\":false}");

        _viewModel.Verify(vm => vm.TouchStart(30, 40), Times.Once);
        _viewModel.Verify(vm => vm.TouchEnd(35, 40), Times.Once);
        _viewModel.Verify(vm => vm.ProcessJavaScriptMessage("{\"selection\":false}"), Times.Once);
    }

    [Test]
    public void SearchResultsBar_IsHiddenOutsideASearch()
    {
        var page = new ViewerView { BindingContext = _viewModel.Object };

        Assert.IsFalse(page.GetVisualTreeDescendants().OfType<Ralmetra.Viewer.Search.ViewerSearchResultsView>().Single().IsVisible);
    }
}
