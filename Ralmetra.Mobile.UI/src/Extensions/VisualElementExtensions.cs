using Microsoft.Maui.Controls;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.UI.Extensions;

public static class VisualElementExtensions
{
    /// <summary>
    /// Asks the platform's IVisualElementHelper whether the native view behind the element still
    /// exists.
    /// </summary>
    public static bool IsNativeViewAlive(this VisualElement visualElement) =>
        IoCContainer.Instance.Resolve<IVisualElementHelper>().IsNativeViewAlive(visualElement);
}
