using Microsoft.Maui.Controls;
using Prism.Navigation;
using Ralmetra.Controls;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Tests.Parts.App;
using CheckBox = Ralmetra.Controls.CheckBox;

namespace Ralmetra.Tests.Parts.Dialogs;

public class DialogViewTests
{
    private static (DialogView Page, MessageDialogModel Model, List<DialogResult> Results) Show(DialogStyle style)
    {
        UiThread.Install();
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        IoCContainer.Instance.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
        var model = new MessageDialogModel("Remove the book?", "It stays in the cloud.", "Remove", "Keep", style: style, optionText: "Also from the Kindle");
        var results = new List<DialogResult>();
        model.ResultStream.Subscribe(results.Add);
        var viewModel = new MessageViewModel();
        var page = new DialogView { BindingContext = viewModel };
        viewModel.Initialize(new NavigationParameters { { DialogViewModel<object>.ModelKey, model } });
        return (page, model, results);
    }

    [Test]
    public void TickingTheCheckboxDialogsOption_ThenConfirming_GivesPositiveChecked()
    {
        var (page, _, results) = Show(DialogStyle.Checkbox);
        var card = (Grid)((Border)((DialogFrame)page.Content).Content).Content;

        card.Children.OfType<CheckBox>().Single().Checked = true;
        var positive = (Button)card.Children.OfType<DialogActionStack>().Single().Children[1];
        positive.Command.Execute(null);

        CollectionAssert.AreEqual(new[] { DialogResult.PositiveChecked }, results);
    }

    [Test]
    public void TappingTheBackground_CancelsTheDialog()
    {
        var (page, _, results) = Show(DialogStyle.Simple);

        page.SendBackgroundClick();

        CollectionAssert.AreEqual(new[] { DialogResult.Cancel }, results);
    }
}
