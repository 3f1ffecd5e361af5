using System.Reactive.Linq;
using Microsoft.Maui.Controls.Xaml;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using static Ralmetra.Events.Shelf.KindleEvents;

namespace Ralmetra.Shelf.Kindle;

/// <summary>
/// The Kindle setup wizard's sheet: the shown step's number on top and the steps' pages, the one
/// of the view model's ViewIndex shown. The wizard's close request (its close button, the back
/// key, a configured device) closes the sheet.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ConfigureKindleView
{
    public ConfigureKindleView(IConfigureKindleViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        EventsHub.EventsStream<ConfigureKindleCloseRequested>().Take(1).ObserveOnUI().Subscribe(_ =>
            IoCContainer.Instance.Resolve<IAppNavigationService>().ClosePopup(Constants.Views.ConfigureKindleView).Subscribe(_ => { }, _ => { }));
    }

    protected override bool OnBackButtonPressed()
    {
        (BindingContext as IConfigureKindleViewModel)?.CloseViewCommand.Execute(null);
        return true;
    }
}
