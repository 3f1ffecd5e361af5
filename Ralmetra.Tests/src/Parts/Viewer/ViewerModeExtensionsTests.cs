using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Tests.Parts.Viewer;

public class ViewerModeExtensionsTests
{
    [SetUp]
    public void SetUp()
    {
        // The app's colours read the platform once.
        Mobile.IoC.ContainerIniter.Setup();
        Mobile.IoC.IoCContainer.Instance.RegisterConstant(Mock.Of<Mobile.Common.IPlatformInfo>(p => p.IsDroid));
    }

    /// <summary>
    /// The system bars take the page's colour of the reader's mode: white, black, light sepia.
    /// </summary>
    [Test]
    public void ReaderModes_GiveTheirPageColours()
    {
        Assert.AreEqual(Ralmetra.Theme.LightColors.ViewerBackground, ViewerMode.Day.ToViewerBackgroundColor());
        Assert.AreEqual(Ralmetra.Theme.DarkColors.ViewerBackground, ViewerMode.Night.ToViewerBackgroundColor());
        Assert.AreEqual(Ralmetra.Constants.Colors.SepiaLight, ViewerMode.Sepia.ToViewerBackgroundColor());
    }
}
