/*
 * Tags each sub-menu with its AudioSubMenuKind so that callers can tell sub-menus apart.
 */
namespace Ralmetra.Player.Settings
{
    public interface ISubMenuViewModel
    {
        AudioSubMenuKind Kind
        {
            get;
        }
    }
}
