using Microsoft.Maui.Controls;

namespace Ralmetra.Navigation
{
    public interface IAppWindowManager
    {
        IReadOnlyList<Window> Windows { get; }
        
        /// <summary>
        /// Adds a window that then appears in Windows.
        /// </summary>
        void OpenWindow(Window window);

        /// <summary>
        /// The window that shows the application's pages.
        /// </summary>
        Window GetWindow(Application application);
    }
}
