using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Moq.Protected;
using Optional;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Tests.Parts.App;

namespace Ralmetra.Tests.Parts.Dialogs;

public class BaseNativeDialogServiceTests
{
    private Mock<BaseNativeDialogService> _service = null!;
    private IMessageDialogModel? _shown;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        _shown = null;
        _service = new Mock<BaseNativeDialogService> { CallBase = true };
        _service.Setup(s => s.ShowMessage(It.IsAny<IMessageDialogModel>()))
            .Returns((IMessageDialogModel model) =>
            {
                _shown = model;
                return model.ResultStream;
            });
    }

    [Test]
    public void TappingTheServersPosition_ClosesTheChoosePositionDialogWithIt()
    {
        var remote = new PositionItem(4200);
        var results = new List<Option<PositionItem>>();

        _service.Object.ShowChoosePositionDialog("Where to continue?", new PositionItem(17), remote).Subscribe(results.Add);
        var rows = (VerticalStackLayout)((ContentView)_shown!.Content).Content;
        var remoteRow = (Button)rows.Children[1];
        remoteRow.Command.Execute(remoteRow.CommandParameter);

        CollectionAssert.AreEqual(new[] { Option.Some(remote) }, results);
        Assert.AreEqual(BaseNativeDialogService.ChoosePositionDialogTag, _shown.Tag);
    }

    [Test]
    public void CancellingTheChoosePositionDialog_GivesNoPosition()
    {
        var results = new List<Option<PositionItem>>();

        _service.Object.ShowChoosePositionDialog("Where to continue?", new PositionItem(17), new PositionItem(4200)).Subscribe(results.Add);
        _shown!.CancelCommand.Execute(null);

        CollectionAssert.AreEqual(new[] { Option.None<PositionItem>() }, results);
    }

    [Test]
    public void InTheReader_TheChoosePositionDialogTakesTheReadersColourMode()
    {
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        var settings = new Mock<ISettingsReader>();
        settings.Setup(s => s.GetSettings(It.IsAny<Func<IReaderSettings, ViewerMode>>()))
            .Returns((Func<IReaderSettings, ViewerMode> read) => read(Mock.Of<IReaderSettings>(r => r.Mode == ViewerMode.Sepia)));
        IoCContainer.Instance.RegisterConstant(settings.Object);
        _service.Protected().SetupGet<bool>("IsInViewer").Returns(true);

        _service.Object.ShowChoosePositionDialog("Where to continue?", new PositionItem(17), new PositionItem(4200)).Subscribe();

        Assert.AreEqual(Option.Some(ViewerMode.Sepia), ((IChoosePositionContentViewModel)_shown!.Content.BindingContext).ViewerMode);
    }

    [TestCase(DialogResult.PositiveChecked, true)]
    [TestCase(DialogResult.Cancel, false)]
    public void AQuestion_IsAllowedOnlyByAPositiveAnswer(DialogResult answer, bool allowed)
    {
        var answered = new TaskCompletionSource<bool>();
        _service.Setup(s => s.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(answer));

        _service.Object.AskQuestion(MessageDialogModel.Question("Download?", "On mobile data", "Yes", "No"),
            () => answered.SetResult(true), () => answered.SetResult(false));

        Assert.IsTrue(answered.Task.Wait(TimeSpan.FromSeconds(5)));
        Assert.AreEqual(allowed, answered.Task.Result);
    }
}
