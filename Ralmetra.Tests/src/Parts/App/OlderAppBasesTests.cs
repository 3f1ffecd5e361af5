using System;
using System.Reactive.Linq;
using Android.OS;
using Moq;
using Ralmetra.Activities;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Localization;
using Ralmetra.Tests.Parts.Engine;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The older app's bases: BlackBox, its flight recorder, and the screens' base activity.
/// </summary>
public class OlderAppBasesTests
{
    /// <summary>A screen with a device recycle of its own running, as RecycleDevice starts one.</summary>
    private sealed class RecyclingActivity : BaseActivity
    {
        public RecycleWrapper StartRecycle()
        {
            _recycleWrapper = new RecycleWrapper();
            _recycleWrapper.Start();
            return _recycleWrapper;
        }

        public void Resume() => OnResume();

        public void GoHome()
        {
            OnPause();
            OnSaveInstanceState(new Bundle());
        }
    }

    [Test]
    public void DeviceRecycle_EndingWhileTheUserIsAway_IsToldWhenTheSameScreenComesBack()
    {
        EngineHost.Start();
        var container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(container);
        container.RegisterConstant(Mock.Of<ILocalize>());
        container.RegisterConstant(Mock.Of<IActivationService>(a => a.ObserveSignInResult() == Observable.Never<ActivationResult>()));
        var dialogs = new Mock<IAndroidDialogService> { DefaultValue = DefaultValue.Mock };
        container.RegisterConstant(dialogs.Object);
        var activity = new RecyclingActivity();
        activity.Resume();

        var recycle = activity.StartRecycle();
        activity.GoHome();
        Assert.That(() => recycle.IsRunning, Is.False.After(60000, 50));
        activity.Resume();

        dialogs.Verify(d => d.ShowMessageDialog(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>()), Times.Once);
    }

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
