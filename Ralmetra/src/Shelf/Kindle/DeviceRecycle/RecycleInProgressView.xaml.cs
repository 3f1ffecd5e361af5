using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.DeviceRecycle;

/// <summary>
/// A running stage of the recycle step: its Title and a progress indicator.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RecycleInProgressView : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(RecycleInProgressView), string.Empty,
            propertyChanged: (view, _, title) => ((RecycleInProgressView)view).TitleLabel.Text = (string)title);

    public RecycleInProgressView()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
}
