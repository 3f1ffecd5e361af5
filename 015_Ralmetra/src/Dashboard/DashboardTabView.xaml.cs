using Ralmetra.Controls;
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
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DashboardTabView : MainScreenTabPage
    {
        /// <summary>
        /// Change scrolling state and scroll to top.
        /// </summary>
        /// <param name="isScrolling">Take information that is currently scrolling. Should be reset if user stop scrolling.</param>
        /// <returns>Was set 0 to ScrollView.ScrollY ?</returns>
        public bool ScrollToTop(bool isScrolling) { return false; }

        /// <summary>
        /// Code-behind for the dashboard tab; all layout and bindings live in the XAML.
        /// </summary>
        public DashboardTabView()
        {
            InitializeComponent();
        }
    }
}
