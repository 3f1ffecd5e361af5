using Ralmetra.Mobile.UI.Model;
using Ralmetra.Mobile.UI.View;

namespace Ralmetra.Mobile.UI.ViewModel;

/// <summary>
/// A view model the views bind to (activities, fragments, pages): ReactiveUI property changes.
/// </summary>
public interface IRxViewModel : IBaseModel
{
    /// <summary>
    /// The screen showing this model (an activity sets itself while it lives), or null.
    /// </summary>
    IView View { get; set; }

    /// <summary>
    /// The view showing this model came to the front (an activity's resume).
    /// </summary>
    void OnNavigatedTo();

    /// <summary>
    /// The view showing this model left the front (an activity's pause).
    /// </summary>
    void OnNavigatedFrom();
}

public abstract class RxViewModel : BaseModel, IRxViewModel
{
    public IView View { get; set; }

    /// <summary>
    /// A model that loads or subscribes while shown does it here; the base holds nothing to start.
    /// </summary>
    public virtual void OnNavigatedTo()
    {
    }

    /// <summary>
    /// A model that subscribes while shown lets go here; the base holds nothing to stop.
    /// </summary>
    public virtual void OnNavigatedFrom()
    {
    }
}
