using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The view handle of a shown element: the element itself (when it is a view) and its visibility.
/// </summary>
public sealed class ViewWrapper : IViewWrapper
{
    private readonly VisualElement _view;

    public ViewWrapper(VisualElement view) => _view = view;

    public View View => _view as View;

    public bool IsVisible => _view.IsVisible;
}
