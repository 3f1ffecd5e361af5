using Microsoft.Maui.Controls;

namespace Ralmetra.Navigation
{
    /// <summary>
    /// The app's window: named for the platform (its title), or built around its first page.
    /// </summary>
    public class RalmetraWindow : Window
    {
        public RalmetraWindow(string name)
        {
            Title = name;
        }

        public RalmetraWindow(Page page) : base(page)
        {
        }
    }
}
