using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Dialogs;

/// <summary>
/// The choose-position dialog's content: this device's and the server's position; selecting
/// either makes it the SelectedItem.
/// </summary>
public class ChoosePositionContentViewModel : BindableBase, IChoosePositionContentViewModel
{
    private Option<PositionItem> _selectedItem;

    public ChoosePositionContentViewModel(PositionItem localPosition, PositionItem remotePosition)
    {
        LocalPosition = localPosition;
        RemotePosition = remotePosition;
        ItemSelectedCommand = new DelegateCommand<PositionItem>(item => SelectedItem = item.SomeNotNull());
    }

    public PositionItem LocalPosition { get; }

    public PositionItem RemotePosition { get; }

    public Option<PositionItem> SelectedItem
    {
        get => _selectedItem;
        private set => SetProperty(ref _selectedItem, value);
    }

    public ICommand ItemSelectedCommand { get; }

    public Option<ViewerMode> ViewerMode { get; set; }
}
