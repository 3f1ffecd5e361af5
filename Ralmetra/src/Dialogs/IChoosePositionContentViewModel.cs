/*
 * Position picker model offering a local and a remote PositionItem. SelectedItem is an Option, so
 * having no choice is explicit, and selection goes through ItemSelectedCommand. ViewerMode is
 * optional and settable.
 */
using Optional;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Dialogs;

public interface IChoosePositionContentViewModel
{
    PositionItem LocalPosition { get; }
    PositionItem RemotePosition { get; }
    Option<PositionItem> SelectedItem { get; }
    ICommand ItemSelectedCommand { get; }
    Option<ViewerMode> ViewerMode { get; set; }
}
