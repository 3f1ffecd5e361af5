/*
 * The five main-screen tabs; Dashboard is 0 and therefore the default value.
 */
namespace Ralmetra.Main
{
    public enum MainScreenTab
    {
        Dashboard,
        Catalogue,
        Shelves,
        Search,
        MainMenu
    }
}
