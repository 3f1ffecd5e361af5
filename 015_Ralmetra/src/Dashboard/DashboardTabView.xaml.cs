using Ralmetra.Controls;

namespace Ralmetra.Dashboard
{
    public partial class DashboardTabView : MainScreenTabPage
    {
        /// <summary>
        /// Code-behind for the dashboard tab; all layout and bindings live in the XAML.
        /// </summary>
        public DashboardTabView()
        {
            InitializeComponent();
        }
    }
}
