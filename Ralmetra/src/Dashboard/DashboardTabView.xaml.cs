using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Selectors;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Utils;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Microsoft.Maui.Controls.Shapes;

namespace Ralmetra.Dashboard
{
    /// <summary>
    /// Dashboard screen.
    /// </summary>
    public partial class DashboardTabView : MainScreenTabPage
    {
        /// <summary>
        /// Change scrolling state and scroll to top.
        /// </summary>
        /// <param name="isScrolling">Take information that is currently scrolling. Should be reset if user stop scrolling.</param>
        /// <returns>Was set 0 to ScrollView.ScrollY ?</returns>
        public bool ScrollToTop(bool isScrolling) { return false; }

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
