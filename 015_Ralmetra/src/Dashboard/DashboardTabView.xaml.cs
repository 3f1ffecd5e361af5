using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Selectors;

namespace Ralmetra.Dashboard
{
    public partial class DashboardTabView : MainScreenTabPage
    {
        /// <summary>
        /// Code-behind for the dashboard tab; the layout and bindings live in the XAML, the panels'
        /// templates are built in code and handed to the panel selector.
        /// </summary>
        public DashboardTabView()
        {
            InitializeComponent();
            var selector = (DashboardPanelDataTemplateSelector)Resources["DashboardPanelDataTemplateSelector"];
            selector.UserStatsTemplate = new DataTemplate(LoadUserStatsPanelTemplate);
            selector.SubscriptionInfoTemplate = CreateSubscriptionInfoPanelTemplate();
        }
    }
}
