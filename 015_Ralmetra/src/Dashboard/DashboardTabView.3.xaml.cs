using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Api.Solr.Enums;
using Ralmetra.Api.Solr.Model;
using Ralmetra.Controls.ScrollView;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.ExternalOrder;
using Ralmetra.Core.Api3.Sample;
using Ralmetra.Core.Utils;
using Ralmetra.Dashboard.BestsellersTabView.BestsellersSection;
using Ralmetra.Dashboard.BestsellersTabView.BestsellersSection.CategorySection;
using Ralmetra.Dashboard.BestsellersTabView.BestsellersSection.FormatSection;
using Ralmetra.Dashboard.LastViewedBooksTabView.BrowserLastViewedDescriptionSection;
using Ralmetra.Dashboard.LastViewedBooksTabView.BrowserLastViewedDescriptionSection.LastViewedBookTile;
using Ralmetra.Dashboard.OrderTrackingSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.BookPurchaseSection.BookPurchaseViewModel;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.CurrentPromotionSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.FormatSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.FormatSection.BooksFormatSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.FormatSection.BooksFormatSection.BookContainerView;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.FormatSection.PromotionsDetail.BundleFormBookFormatSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.NoCurrentPromotionSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.NoCurrentPromotionSection.NoCurrentPromotionTileView;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.PersonalisedOfferSection.PersonalisedOfferButtonPurchase;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.PromotionButtonSection.ButtonBuyPromotionViewModel;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.UpcomingPromotionSection;
using Ralmetra.Dashboard.PromotionsTabView.PromotionsSection.UpcomingPromotionSection.UpcomingPromotionTile;
using Ralmetra.Dashboard.RecentlyAddedTabView.RecentlyAddedSection.SampleBooksFormatSection;
using Ralmetra.Domain.Kindle.Enums;
using Ralmetra.Domain.Model;
using Ralmetra.Domain.Model.Enum;
using Ralmetra.Kindle.Orders.Enums;
using Ralmetra.Kindle.Orders.ViewModel;
using Ralmetra.Mobile.Common.Dashboard;
using Ralmetra.Mobile.Common.Enums;
using Ralmetra.Mobile.Common.Extensions.Book;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Common.Log;
using Ralmetra.Mobile.Common.Metrics.Events.Book;
using Ralmetra.Mobile.Common.Metrics.Events.General;
using Ralmetra.Mobile.Common.Metrics.Events.UnreadBooks;
using Ralmetra.Mobile.Common.Utils;
using Ralmetra.Mobile.Controls.RalmetraIcon;
using Ralmetra.Mobile.Domain.Enums;
using Ralmetra.Mobile.Dspl.Actions.Button;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Localization.ResourceModel;
using Ralmetra.Plans.List.Model;
using Ralmetra.Plans.List.ViewModel;
using Ralmetra.Plans.Plan.Model;
using Ralmetra.Plans.Plan.ViewModel;
using Ralmetra.Plans.Subscribe.Status.ViewModel;
using Ralmetra.Plans.Subscript.View;
using Ralmetra.Popup.Base;
using Ralmetra.Rules.Extensions.Books;
using Ralmetra.Rules.Extensions.Formats;
using Ralmetra.Rules.Extensions.Markets;
using Ralmetra.Rules.SynchronizationMechanism.ExternalOrder;
using Ralmetra.Rules.SynchronizationMechanism.PlanEvents;
using Ralmetra.Rules.SynchronizationMechanism.PlanEvents.PlanChanged;
using Ralmetra.Rules.SynchronizationMechanism.SoftFailure;
using Ralmetra.Rules.Util.Messenger;
using Ralmetra.Rules.ViewModel.ExternalOrder;
using Ralmetra.Rules.ViewModel.Mall;
using Ralmetra.Rules.ViewModel.Sample;
using Ralmetra.Rules.ViewModel.Warning;
using Microsoft.Maui.Controls.Shapes;

namespace Ralmetra.Dashboard;

/// <summary>
/// Dashboard screen.
/// </summary>
public partial class DashboardTabView {
    /// <summary>
    /// Change scrolling state and scroll to top.
    /// </summary>
    /// <param name="isScrolling">Take information that is currently scrolling. Should be reset if user stop scrolling.</param>
    /// <returns>Was set 0 to ScrollView.ScrollY ?</returns>
    public bool ScrollToTop(bool isScrolling) { return false; }
}
