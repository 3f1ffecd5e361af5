/*
 * Declares one check of whether a MAUI visual element still has a live native view.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Mobile.UI;

public interface IVisualElementHelper
{
    bool IsNativeViewAlive(VisualElement visualElement);
}
