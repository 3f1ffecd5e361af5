/*
 * Renders a Panel frame with an elevation shadow and a bitmap background clipped to rounded
 * corners. Attaching an element, or changing the background source, corner radius or shadow
 * spread, all lead to UpdateBackgroundSource, which redraws both.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Ralmetra.Controls;
using Microsoft.Maui.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;

namespace Ralmetra.Droid.Renderers;

public sealed class PanelRenderer : FrameRenderer
{
    public PanelRenderer(Context context) : base(context)
    {

    }

    protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
    {
        base.OnElementChanged(e);

        if (e.NewElement is Panel panel)
            UpdateBackgroundSource(panel);
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnElementPropertyChanged(sender, e);
        
        if (e.PropertyName == Panel.BackgroundSourceProperty.PropertyName)
            UpdateBackgroundSource((Panel) Element);
        else if (e.PropertyName == Frame.CornerRadiusProperty.PropertyName && Element is Panel panel)
            UpdateBackgroundSource(panel);
        else if (e.PropertyName == Panel.ShadowSpreadProperty.PropertyName)
            UpdateBackgroundSource((Panel) Element);
    }

    private void UpdateBackgroundSource(Panel panel)
    {
        // A spread of zero or less leaves the current elevation as it is rather than resetting it.
        if (panel.ShadowSpread > 0)
        {
            CardElevation = Context?.DpToPixels(panel.ShadowSpread) ?? 0;
            Elevation = Context?.DpToPixels(panel.ShadowSpread) ?? 0;
        }

        // Without a background image the shadow still applies; only the drawable step is skipped.
        if (panel.BackgroundSource == null)
            return;
        
        var bmp = ResourceManager.GetBitmap(Resources, panel.BackgroundSource);
        var drawable = new RoundCornersDrawable(bmp, Context?.DpToPixels(panel.CornerRadius) ?? 0, 0);
        Control.SetBackground(drawable);
    }
}
