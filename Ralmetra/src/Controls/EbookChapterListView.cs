using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// The e-book's table of contents in the reader: chapters before the current one in
/// BeforeCurrentColor, the rest in AfterCurrentColor.
/// </summary>
public class EbookChapterListView : ViewerListView
{
    public static readonly BindableProperty BeforeCurrentColorProperty =
        BindableProperty.Create(nameof(BeforeCurrentColor), typeof(Color), typeof(EbookChapterListView), null);

    public static readonly BindableProperty AfterCurrentColorProperty =
        BindableProperty.Create(nameof(AfterCurrentColor), typeof(Color), typeof(EbookChapterListView), null);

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
}
