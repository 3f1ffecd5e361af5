using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Viewer.Menu;

/// <summary>
/// The reader's top bar, bound to an IViewerMenuViewModel: its styles follow the reader's mode
/// (day, night, sepia) while a menu is bound; its buttons are ButtonWidth square.
/// </summary>
public partial class ViewerTopMenuView
{
    public static readonly BindableProperty ButtonWidthProperty =
        BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(ViewerTopMenuView), 44d);

    private readonly SerialDisposable _modeSubscription = new SerialDisposable();

    public ViewerTopMenuView()
    {
        InitializeComponent();
    }

    public double ButtonWidth
    {
        get => (double)GetValue(ButtonWidthProperty);
        set => SetValue(ButtonWidthProperty, value);
    }

    /// <summary>
    /// The settings button, for the reader's onboarding hint.
    /// </summary>
    internal View SettingsView => SettingsButton;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _modeSubscription.Disposable = BindingContext is IViewerMenuViewModel { Settings: { } settings }
            ? settings.ObserveForChange(x => x.Mode, true).Select(_ => settings.Mode).Subscribe(OnReaderModeUpdated)
            : Disposable.Empty;
    }

    /// <summary>
    /// The controls take the unprefixed style keys as dynamic resources, so the mode's styles are
    /// put under them; an unknown mode takes the day styles.
    /// </summary>
    private void OnReaderModeUpdated(ViewerMode mode)
    {
        var prefix = mode switch
        {
            ViewerMode.Night => "Night",
            ViewerMode.Sepia => "Sepia",
            _ => "Day",
        };
        foreach (var key in new[] { "MenuBarStyle", "MenuImageButtonStyle", "MenuBoxStyle", "MenuEntryStyle" })
        {
            Resources[key] = Resources[prefix + key];
        }
    }
}
