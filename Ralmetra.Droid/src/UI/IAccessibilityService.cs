using Xamarin.Forms;

namespace Ralmetra.Droid.UI
{
    /// <summary>
    /// Lets the screen reader know about an element, as if it had gained focus.
    /// </summary>
    public interface IAccessibilityService
    {
        void SendFocusAccessibilityEvent(VisualElement onView);
    }
}
