using System.Collections;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A pager that shows one item of ItemsSource at a time, the one at CurrentIndex: an item that is
/// a View is shown as it is, any other through ItemTemplate (a selector's template for the item)
/// with the item as its BindingContext.
/// With EnableSwipe a fling to the left shows the next item, to the right the previous one; with
/// EnableAnimation the item shown fades in over AnimationDuration ms. ShowIndicators and
/// HasUniformTabletView are read by the platform handler.
/// </summary>
public class ParallaxView : Grid
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ParallaxView), null, propertyChanged: (b, _, _) => ((ParallaxView)b).BuildItems());

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ParallaxView), null, propertyChanged: (b, _, _) => ((ParallaxView)b).BuildItems());

    public static readonly BindableProperty CurrentIndexProperty =
        BindableProperty.Create(nameof(CurrentIndex), typeof(int), typeof(ParallaxView), 0, BindingMode.TwoWay, propertyChanged: (b, _, _) => ((ParallaxView)b).ShowCurrent(true));

    public static readonly BindableProperty AnimationDurationProperty =
        BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(ParallaxView), 250);

    public static readonly BindableProperty EnableSwipeProperty =
        BindableProperty.Create(nameof(EnableSwipe), typeof(bool), typeof(ParallaxView), true);

    public static readonly BindableProperty ShowIndicatorsProperty =
        BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(ParallaxView), true);

    public static readonly BindableProperty EnableAnimationProperty =
        BindableProperty.Create(nameof(EnableAnimation), typeof(bool), typeof(ParallaxView), false);

    public static readonly BindableProperty HasUniformTabletViewProperty =
        BindableProperty.Create(nameof(HasUniformTabletView), typeof(bool), typeof(ParallaxView), false);

    public ParallaxView()
    {
        RowSpacing = 0;
        ColumnSpacing = 0;
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public int CurrentIndex
    {
        get => (int)GetValue(CurrentIndexProperty);
        set => SetValue(CurrentIndexProperty, value);
    }

    public int AnimationDuration
    {
        get => (int)GetValue(AnimationDurationProperty);
        set => SetValue(AnimationDurationProperty, value);
    }

    public bool EnableSwipe
    {
        get => (bool)GetValue(EnableSwipeProperty);
        set => SetValue(EnableSwipeProperty, value);
    }

    public bool ShowIndicators
    {
        get => (bool)GetValue(ShowIndicatorsProperty);
        set => SetValue(ShowIndicatorsProperty, value);
    }

    public bool EnableAnimation
    {
        get => (bool)GetValue(EnableAnimationProperty);
        set => SetValue(EnableAnimationProperty, value);
    }

    public bool HasUniformTabletView
    {
        get => (bool)GetValue(HasUniformTabletViewProperty);
        set => SetValue(HasUniformTabletViewProperty, value);
    }

    /// <summary>
    /// Called by the platform handler on a horizontal fling.
    /// </summary>
    public void OnFling(FlingDirection direction)
    {
        if (!EnableSwipe)
        {
            return;
        }

        if (direction == FlingDirection.Left && CurrentIndex < Children.Count - 1)
        {
            CurrentIndex++;
        }
        else if (direction == FlingDirection.Right && CurrentIndex > 0)
        {
            CurrentIndex--;
        }
    }

    private void BuildItems()
    {
        Children.Clear();
        foreach (var item in ItemsSource ?? new object[0])
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = item as View ?? template?.CreateContent() as View;
            if (view == null)
            {
                continue;
            }

            if (!ReferenceEquals(view, item))
            {
                view.BindingContext = item;
            }

            Children.Add(view);
        }

        ShowCurrent(false);
    }

    private void ShowCurrent(bool animate)
    {
        for (var i = 0; i < Children.Count; i++)
        {
            var view = (View)Children[i];
            view.IsVisible = i == CurrentIndex;
            if (i == CurrentIndex && animate && EnableAnimation && view.Handler != null)
            {
                view.Opacity = 0;
                view.FadeTo(1, (uint)AnimationDuration);
            }
        }
    }
}
