using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Options;
using Ralmetra.Options.Publication;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Tests.Parts.App;

namespace Ralmetra.Tests.Parts.Dialogs;

public class PublicationOptionsViewTests
{
    private readonly Mock<ICommand> _selected = new();
    private readonly Mock<IMainPublicationOptionsViewModel> _mainOptions = new();
    private readonly Mock<IPublicationOptionsViewModel> _sheet = new();
    private MenuOption _markAsRead = null!;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        IoCContainer.Instance.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
        _markAsRead = new MenuOption(MenuOptionKind.MarkAsRead, "Mark as read", null, Mock.Of<ICommand>(), UiId.PublicationOptionsView);
        var list = new Mock<IOptionListViewModel>();
        list.Setup(l => l.Options).Returns(new IMenuOption[] { _markAsRead });
        list.Setup(l => l.OptionSelectedCommand).Returns(_selected.Object);
        _selected.Setup(c => c.CanExecute(It.IsAny<object>())).Returns(true);
        _mainOptions.Setup(m => m.SubMenus).Returns(new IPublicationSubMenuViewModel[] { list.Object, Mock.Of<IRatingViewModel>() });
        _sheet.Setup(s => s.MainOptions).Returns(_mainOptions.Object);
    }

    [Test]
    public void TappingAnOptionOfTheShownList_SelectsThatOption()
    {
        var page = new PublicationOptionsView { BindingContext = _sheet.Object };

        var option = ((VerticalStackLayout)((ContentView)page.Content).Content).Children.OfType<Button>().Single();
        option.Command.Execute(option.CommandParameter);

        _selected.Verify(c => c.Execute(_markAsRead));
    }

    [Test]
    public void WhenTheFlowMovesOn_TheSheetShowsTheNextSubMenu()
    {
        var page = new PublicationOptionsView { BindingContext = _sheet.Object };

        _mainOptions.Setup(m => m.CurrentSubMenuIndex).Returns(1);
        _mainOptions.Raise(m => m.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IMainPublicationOptionsViewModel.CurrentSubMenuIndex)));

        Assert.IsInstanceOf<Stepper>(((VerticalStackLayout)((ContentView)page.Content).Content).Children[1]);
    }
}
