using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A ring showing progress: the unfinished ring, and over it the finished arc from
/// StartingDegree (0 = three o'clock, -90 = twelve o'clock) clockwise, Progress of MaxProgress;
/// Text is written in its middle in TextColor at TextSize.
/// </summary>
public class DonutProgress : GraphicsView, IDrawable
{
    public static readonly BindableProperty ProgressProperty = Redrawing(nameof(Progress), typeof(double), 0d);
    public static readonly BindableProperty MaxProgressProperty = Redrawing(nameof(MaxProgress), typeof(double), 100d);
    public static readonly BindableProperty StartingDegreeProperty = Redrawing(nameof(StartingDegree), typeof(double), 0d);
    public static readonly BindableProperty FinishedStrokeColorProperty = Redrawing(nameof(FinishedStrokeColor), typeof(Color), Colors.Green);
    public static readonly BindableProperty UnfinishedStrokeColorProperty = Redrawing(nameof(UnfinishedStrokeColor), typeof(Color), Colors.LightGray);
    public static readonly BindableProperty FinishedStrokeWidthProperty = Redrawing(nameof(FinishedStrokeWidth), typeof(double), 4d);
    public static readonly BindableProperty UnfinishedStrokeWidthProperty = Redrawing(nameof(UnfinishedStrokeWidth), typeof(double), 4d);
    public static readonly BindableProperty TextProperty = Redrawing(nameof(Text), typeof(string), null);
    public static readonly BindableProperty TextColorProperty = Redrawing(nameof(TextColor), typeof(Color), Colors.Black);
    public static readonly BindableProperty TextSizeProperty = Redrawing(nameof(TextSize), typeof(double), 14d);

    public DonutProgress()
    {
        Drawable = this;
    }

    public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    public double MaxProgress { get => (double)GetValue(MaxProgressProperty); set => SetValue(MaxProgressProperty, value); }
    public double StartingDegree { get => (double)GetValue(StartingDegreeProperty); set => SetValue(StartingDegreeProperty, value); }
    public Color FinishedStrokeColor { get => (Color)GetValue(FinishedStrokeColorProperty); set => SetValue(FinishedStrokeColorProperty, value); }
    public Color UnfinishedStrokeColor { get => (Color)GetValue(UnfinishedStrokeColorProperty); set => SetValue(UnfinishedStrokeColorProperty, value); }
    public double FinishedStrokeWidth { get => (double)GetValue(FinishedStrokeWidthProperty); set => SetValue(FinishedStrokeWidthProperty, value); }
    public double UnfinishedStrokeWidth { get => (double)GetValue(UnfinishedStrokeWidthProperty); set => SetValue(UnfinishedStrokeWidthProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }

    /// <summary>The finished part, 0 to 1; nothing is finished while MaxProgress is not above 0.</summary>
    public double Fraction => MaxProgress > 0 ? Math.Clamp(Progress / MaxProgress, 0, 1) : 0;

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var inset = (float)Math.Max(FinishedStrokeWidth, UnfinishedStrokeWidth) / 2;
        var ring = dirtyRect.Inflate(-inset, -inset);
        canvas.StrokeColor = UnfinishedStrokeColor;
        canvas.StrokeSize = (float)UnfinishedStrokeWidth;
        canvas.DrawEllipse(ring);
        if (!string.IsNullOrEmpty(Text) && TextSize > 0)
        {
            canvas.FontColor = TextColor;
            canvas.FontSize = (float)TextSize;
            canvas.DrawString(Text, ring, HorizontalAlignment.Center, VerticalAlignment.Center);
        }

        if (Fraction <= 0)
        {
            return;
        }
        canvas.StrokeColor = FinishedStrokeColor;
        canvas.StrokeSize = (float)FinishedStrokeWidth;
        // MAUI's arcs run counter-clockwise from three o'clock for growing angles.
        var start = (float)-StartingDegree;
        canvas.DrawArc(ring, start, start - (float)(Fraction * 360), true, false);
    }

    private static BindableProperty Redrawing(string name, Type type, object defaultValue) =>
        BindableProperty.Create(name, type, typeof(DonutProgress), defaultValue,
            propertyChanged: (bindable, _, _) => ((DonutProgress)bindable).Invalidate());
}
