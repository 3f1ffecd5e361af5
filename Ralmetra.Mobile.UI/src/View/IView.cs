namespace Ralmetra.Mobile.UI.View;

/// <summary>
/// A screen its view model can ask about and close (an activity: shown between resume and pause,
/// closed by finishing itself).
/// </summary>
public interface IView
{
    bool IsVisible { get; }

    void CloseView();
}
