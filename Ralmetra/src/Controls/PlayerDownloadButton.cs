using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Controls;

/// <summary>
/// The player's download button while a chapter downloads: the download's progress ring around a
/// stop (or, after an error, retry) button; tapping runs Command.
/// </summary>
public class PlayerDownloadButton : ContentView
{
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(int), typeof(PlayerDownloadButton), 0);
    public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(PlayerDownloadButton), false,
        propertyChanged: (bindable, _, _) => ((PlayerDownloadButton)bindable).UpdateButton());
    public static readonly BindableProperty ButtonSizeProperty = BindableProperty.Create(nameof(ButtonSize), typeof(double), typeof(PlayerDownloadButton), 144d);
    public static readonly BindableProperty ProgressSizeProperty = BindableProperty.Create(nameof(ProgressSize), typeof(double), typeof(PlayerDownloadButton), 142d);
    public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(PlayerDownloadButton), 48d);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(PlayerDownloadButton));

    private readonly Button _button;

    public PlayerDownloadButton()
    {
        var ring = new DonutProgress { StartingDegree = -90, InputTransparent = true };
        ring.SetBinding(DonutProgress.ProgressProperty, new Binding(nameof(Progress), source: this));
        ring.SetBinding(HeightRequestProperty, new Binding(nameof(ProgressSize), source: this));
        ring.SetBinding(WidthRequestProperty, new Binding(nameof(ProgressSize), source: this));
        ring.SetBinding(IsVisibleProperty, new Binding(nameof(HasError), source: this, converter: new Converters.InvertedBooleanValueConverter()));
        _button = new Button();
        _button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
        _button.SetBinding(HeightRequestProperty, new Binding(nameof(ButtonSize), source: this));
        _button.SetBinding(WidthRequestProperty, new Binding(nameof(ButtonSize), source: this));
        UpdateButton();
        Content = new Grid { ring, _button };
    }

    public int Progress { get => (int)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
    public double ButtonSize { get => (double)GetValue(ButtonSizeProperty); set => SetValue(ButtonSizeProperty, value); }
    public double ProgressSize { get => (double)GetValue(ProgressSizeProperty); set => SetValue(ProgressSizeProperty, value); }
    public double ImageSize { get => (double)GetValue(ImageSizeProperty); set => SetValue(ImageSizeProperty, value); }
    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    private void UpdateButton() => _button.Text = HasError ? "Retry" : "Stop";
}
