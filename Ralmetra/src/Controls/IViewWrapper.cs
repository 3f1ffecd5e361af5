namespace Ralmetra.Controls;

/// <summary>
/// Minimal view handle so services can check visibility without a view type.
/// </summary>
public interface IViewWrapper
{
    bool IsVisible { get; }

    /// <summary>
    /// The view a hint anchors on: the wrapper itself when it is a view.
    /// </summary>
    Microsoft.Maui.Controls.View View => this as Microsoft.Maui.Controls.View;
}
