using System.Collections.ObjectModel;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// The observable list that the app's list views bind to (shelves, collections, search results).
/// </summary>
public class ExtendedObservableCollection<T> : ObservableCollection<T>
{
}
