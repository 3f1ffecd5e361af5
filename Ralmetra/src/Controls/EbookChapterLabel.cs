using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Viewer.Toc;

namespace Ralmetra.Controls;

/// <summary>
/// A chapter's title in the reader's contents, coloured by where it lies from the chapter being
/// read (Position): chapters before it in BeforeCurrentColor, the current one in the app's green,
/// the others in AfterCurrentColor.
/// </summary>
public class EbookChapterLabel : Label
{
    public static readonly BindableProperty BeforeCurrentColorProperty =
        BindableProperty.Create(nameof(BeforeCurrentColor), typeof(Color), typeof(EbookChapterLabel), null, propertyChanged: (bindable, _, _) => ((EbookChapterLabel)bindable).UpdateColor());

    public static readonly BindableProperty AfterCurrentColorProperty =
        BindableProperty.Create(nameof(AfterCurrentColor), typeof(Color), typeof(EbookChapterLabel), null, propertyChanged: (bindable, _, _) => ((EbookChapterLabel)bindable).UpdateColor());

    public static readonly BindableProperty PositionProperty =
        BindableProperty.Create(nameof(Position), typeof(TocItemPosition), typeof(EbookChapterLabel), TocItemPosition.Default, propertyChanged: (bindable, _, _) => ((EbookChapterLabel)bindable).UpdateColor());

    public Color BeforeCurrentColor
    {
        get => (Color)GetValue(BeforeCurrentColorProperty);
        set => SetValue(BeforeCurrentColorProperty, value);
    }

    public Color AfterCurrentColor
    {
        get => (Color)GetValue(AfterCurrentColorProperty);
        set => SetValue(AfterCurrentColorProperty, value);
    }

    public TocItemPosition Position
    {
        get => (TocItemPosition)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    private void UpdateColor() => TextColor = Position switch
    {
        TocItemPosition.BeforeCurrent => BeforeCurrentColor,
        TocItemPosition.Current => Constants.Colors.RalmetraGreen,
        _ => AfterCurrentColor
    };
}
