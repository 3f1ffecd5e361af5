using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Mopups.Pages;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Runs BackgroundTappedCommand (bound against the page's binding context) when the popup's
/// background is tapped, if the command can run.
/// </summary>
public class PopupPageBackgroundTappedBehavior : Behavior<PopupPage>
{
    public static readonly BindableProperty BackgroundTappedCommandProperty =
        BindableProperty.Create(nameof(BackgroundTappedCommand), typeof(ICommand), typeof(PopupPageBackgroundTappedBehavior));

    public ICommand BackgroundTappedCommand
    {
        get => (ICommand)GetValue(BackgroundTappedCommandProperty);
        set => SetValue(BackgroundTappedCommandProperty, value);
    }

    protected override void OnAttachedTo(PopupPage page)
    {
        base.OnAttachedTo(page);
        BindingContext = page.BindingContext;
        page.BindingContextChanged += OnPageBindingContextChanged;
        page.BackgroundClicked += OnBackgroundClicked;
    }

    protected override void OnDetachingFrom(PopupPage page)
    {
        page.BindingContextChanged -= OnPageBindingContextChanged;
        page.BackgroundClicked -= OnBackgroundClicked;
        base.OnDetachingFrom(page);
    }

    private void OnPageBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

    private void OnBackgroundClicked(object sender, EventArgs e)
    {
        if (BackgroundTappedCommand?.CanExecute(null) == true)
        {
            BackgroundTappedCommand.Execute(null);
        }
    }
}
