namespace Ralmetra.Controls;

/// <summary>
/// The dashboard's row of publications picked for the user, scrolled sideways (its platform
/// handler gives it the personalized item views).
/// </summary>
public class DashboardPersonalizedPublicationListView : FastHorizontalListView
{
}
