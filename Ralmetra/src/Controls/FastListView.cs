using System.Collections;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Theme;

namespace Ralmetra.Controls;

/// <summary>
/// A list the platform shows in a recycler view inside a pull-to-refresh layout: pulling runs
/// RefreshCommand with IsRefreshing set until the command's owner resets it; the list is padded by
/// Padding and coloured from Theme. With ShowOnlyEmptyTemplate it shows only its empty row: the
/// picture, EmptyViewText and a button titled EmptyViewActionText that runs EmptyViewCommand.
/// </summary>
public class FastListView : View, IFastListView
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(FastListView), null);

    public static readonly BindableProperty IsPullToRefreshEnabledProperty =
        BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(FastListView), false);

    public static readonly BindableProperty IsRefreshingProperty =
        BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(FastListView), false, BindingMode.TwoWay);

    public static readonly BindableProperty RefreshCommandProperty =
        BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(FastListView), null);

    public static readonly BindableProperty PullToRefreshIndicatorColorProperty =
        BindableProperty.Create(nameof(PullToRefreshIndicatorColor), typeof(Color), typeof(FastListView), Colors.Black);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(FastListView), Thickness.Zero);

    public static readonly BindableProperty ThemeProperty =
        BindableProperty.Create(nameof(Theme), typeof(IAppTheme), typeof(FastListView), null,
            defaultValueCreator: _ => Ralmetra.Theme.AppTheme.Current);

    public static readonly BindableProperty ChildrenAnimatorControllerProperty =
        BindableProperty.Create(nameof(ChildrenAnimatorController), typeof(IChildrenAnimatorController), typeof(FastListView), null);

    public static readonly BindableProperty ShowOnlyEmptyTemplateProperty =
        BindableProperty.Create(nameof(ShowOnlyEmptyTemplate), typeof(bool), typeof(FastListView), false);

    public static readonly BindableProperty EmptyViewTextProperty =
        BindableProperty.Create(nameof(EmptyViewText), typeof(string), typeof(FastListView), null);

    public static readonly BindableProperty EmptyViewActionTextProperty =
        BindableProperty.Create(nameof(EmptyViewActionText), typeof(string), typeof(FastListView), null);

    public static readonly BindableProperty EmptyViewCommandProperty =
        BindableProperty.Create(nameof(EmptyViewCommand), typeof(ICommand), typeof(FastListView), null);

    public bool ShowOnlyEmptyTemplate
    {
        get => (bool)GetValue(ShowOnlyEmptyTemplateProperty);
        set => SetValue(ShowOnlyEmptyTemplateProperty, value);
    }

    public string EmptyViewText
    {
        get => (string)GetValue(EmptyViewTextProperty);
        set => SetValue(EmptyViewTextProperty, value);
    }

    public string EmptyViewActionText
    {
        get => (string)GetValue(EmptyViewActionTextProperty);
        set => SetValue(EmptyViewActionTextProperty, value);
    }

    public ICommand EmptyViewCommand
    {
        get => (ICommand)GetValue(EmptyViewCommandProperty);
        set => SetValue(EmptyViewCommandProperty, value);
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public bool IsPullToRefreshEnabled
    {
        get => (bool)GetValue(IsPullToRefreshEnabledProperty);
        set => SetValue(IsPullToRefreshEnabledProperty, value);
    }

    public bool IsRefreshing
    {
        get => (bool)GetValue(IsRefreshingProperty);
        set => SetValue(IsRefreshingProperty, value);
    }

    public ICommand RefreshCommand
    {
        get => (ICommand)GetValue(RefreshCommandProperty);
        set => SetValue(RefreshCommandProperty, value);
    }

    public Color PullToRefreshIndicatorColor
    {
        get => (Color)GetValue(PullToRefreshIndicatorColorProperty);
        set => SetValue(PullToRefreshIndicatorColorProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public IAppTheme Theme
    {
        get => (IAppTheme)GetValue(ThemeProperty);
        set => SetValue(ThemeProperty, value);
    }

    /// <summary>
    /// Given to the item views that animate their children (collection covers).
    /// </summary>
    public IChildrenAnimatorController ChildrenAnimatorController
    {
        get => (IChildrenAnimatorController)GetValue(ChildrenAnimatorControllerProperty);
        set => SetValue(ChildrenAnimatorControllerProperty, value);
    }

    /// <summary>
    /// A refresh may start when pulling is enabled, none is running and the command can run.
    /// </summary>
    public bool RefreshAllowed => IsPullToRefreshEnabled && !IsRefreshing && (RefreshCommand?.CanExecute(null) ?? false);
}
