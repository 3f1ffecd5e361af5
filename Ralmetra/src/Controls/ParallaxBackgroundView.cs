/*
 * Shows a wide background image inside a scroll view and slides it left as a step index rises,
 * giving a parallax effect. The image is as wide as the container plus an extra fraction of that
 * width for each step. Each step shifts the image by 95% of that extra width divided by the step
 * count. Layout passes recompute width and offset, and CurrentStep changes animate the shift.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.UI;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;

namespace Ralmetra.Controls;

public class ParallaxBackgroundView : ScrollView
{
    private const double ParallaxTransitionFactor = 0.95;

    private readonly int _numberOfSteps;

    private readonly double _parallaxFactor;

    private readonly Image _image;

    private double _transitionStep;

    public ParallaxBackgroundView(int numberOfSteps, string fileSource, double parallaxFactor)
    {
        _numberOfSteps = numberOfSteps;
        _parallaxFactor = parallaxFactor;

        // For example, a screen width of 400 with 4 steps and factor 0.5 gives 400 + 400*4*0.5 =
        // 1200.
        var width = LayoutInfo.Instance.ScreenWidth + LayoutInfo.Instance.ScreenWidth * numberOfSteps * _parallaxFactor;

        _image = new Image
        {
            VerticalOptions = LayoutOptions.Fill,
            WidthRequest = width,
            Aspect = Aspect.AspectFill,
            Source = ImageSource.FromFile(fileSource)
        };

        // Binds the image height to this view's own height.
        _image.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: this));

        Content = _image;

        // With the numbers above, (1200-400)/4*0.95 = 190 per step, so step 4 shifts by 760 of the
        // 800 extra width.
        _transitionStep = (width - LayoutInfo.Instance.ScreenWidth) / numberOfSteps * ParallaxTransitionFactor;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        CalculateParallax(width);
    }

    private void CalculateParallax(double controlWidth)
    {
        // Uses the screen width until layout supplies a positive width.
        var containerWidth = controlWidth > 0 ? controlWidth : LayoutInfo.Instance.ScreenWidth;

        var imageWidth = Math.Floor(containerWidth + containerWidth * _numberOfSteps * _parallaxFactor);

        // Only resizes when the width is off by more than 100, so small layout changes keep the
        // current image.
        if (Math.Abs(_image.WidthRequest - (imageWidth + 10)) > 100)
        {
            _image.WidthRequest = imageWidth;
            _transitionStep = (imageWidth - containerWidth) / _numberOfSteps * ParallaxTransitionFactor;

            // Jumps straight to the current step's offset, with no animation.
            var transitionX = _transitionStep * CurrentStep * -1;

            _image.TranslationX = transitionX;
        }
    }

    public static readonly BindableProperty CurrentStepProperty =
        BindableProperty.Create(nameof(CurrentStep), typeof(int), typeof(ParallaxBackgroundView),
            0, BindingMode.OneWay, null, CurrentStepChanged);

    public int CurrentStep
    {
        get => (int)GetValue(CurrentStepProperty);
        set => SetValue(CurrentStepProperty, value);
    }

    private static void CurrentStepChanged(BindableObject view, object oldValue, object newValue)
    {
        ((ParallaxBackgroundView)view).OnCurrentStepChanged((int)newValue);
    }

    private void OnCurrentStepChanged(int newValue)
    {
        this.LogDebug($"TransitionX: {TranslationX}");

        // The value is negative so that higher steps move the image left.
        var transitionX = _transitionStep * newValue * -1;

        _image.TranslateTo(transitionX, 0, 250, Easing.CubicInOut);
    }
}
