using System;
using Moq;
using Ralmetra.Mobile.IoC;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The older app's bases: BlackBox, its flight recorder.
/// </summary>
public class OlderAppBasesTests
{
    [Test]
    public void BlackBox_KeepsAReportUntilTheLogServiceIsThere_ThenSendsItWithTheEventsBeforeIt()
    {
        ContainerIniter.Setup();
        var error = new InvalidOperationException("open failed");
        BlackBox.LogEvent("{0} OnResume", "ReadActivity");

        Assert.IsFalse(BlackBox.TrySendReport(error, "book.epub"));

        var log = new Mock<ILogService>();
        IoCContainer.Instance.RegisterConstant(log.Object);
        Assert.AreEqual(1, BlackBox.SendPendingReports());
        log.Verify(l => l.BlackBox(error, It.Is<string>(info => info.StartsWith("book.epub") && info.Contains("ReadActivity OnResume"))), Times.Once);
        log.Verify(l => l.LogEvent(It.IsAny<string>(), It.IsAny<string>()), Times.Never);
        Assert.AreEqual(0, BlackBox.SendPendingReports());
    }
}
