/*
 * Menu option view model tagged with a MenuOptionKind.
 */
namespace Ralmetra.Options
{
    public interface IMenuOption : IMenuOptionViewModel
    {
        MenuOptionKind Kind { get; }
    }
}
