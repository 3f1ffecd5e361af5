namespace Ralmetra.Controls;

/// <summary>
/// Minimal view handle so services can check visibility without a view type.
/// </summary>
public interface IViewWrapper
{
    bool IsVisible { get; }
}
