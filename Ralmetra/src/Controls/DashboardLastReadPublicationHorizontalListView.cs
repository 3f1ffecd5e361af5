namespace Ralmetra.Controls;

/// <summary>
/// The dashboard's row of the last read publications, scrolled sideways (its platform handler
/// gives it the last-read item views).
/// </summary>
public class DashboardLastReadPublicationHorizontalListView : FastHorizontalListView
{
}
