/*
 * Declares the device shelf information sheet, whose single member closes it.
 */
using System.Windows.Input;

namespace Ralmetra.Shelf.KindleInformation
{
    public interface IKindleShelfInformationViewModel
    {
        ICommand CloseCommand { get; }
    }
}
