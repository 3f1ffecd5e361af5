using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Shelf.Publication.PresentationMode;

/// <summary>
/// The read-or-listen choice of a synchrobook: the phone layout, or the tablet one for the current
/// orientation, over its view model; the back key closes it as its close command does.
/// </summary>
public class ChoosePresentationModePage : ContentPage
{
    public ChoosePresentationModePage(IChoosePresentationModeViewModel viewModel, Func<ViewportOrientation> orientation)
    {
        Content = DeviceInfo.Idiom != DeviceIdiom.Tablet ? new PhoneView()
            : orientation() == ViewportOrientation.Landscape ? new TabletLandscapeView() : new TabletPortraitView();
        BindingContext = viewModel;
    }

    protected override bool OnBackButtonPressed()
    {
        ((IChoosePresentationModeViewModel)BindingContext).CloseViewCommand.Execute(null);
        return true;
    }
}
