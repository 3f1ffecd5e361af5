/*
 * Code-behind for a grid view whose layout is declared in its paired XAML file and compiled at
 * build time; the code only loads that markup when the view is constructed.
 */
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.I18n;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Publication;
using Ralmetra.Theme;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using VisualElement = Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.VisualElement;

namespace Ralmetra.Shelf.Publication.PresentationMode;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class TabletPortraitView : NoSpacingGrid
{
    public TabletPortraitView()
    {
        // Creates the child elements declared in the paired XAML file; they do not exist before
        // this call finishes.
        InitializeComponent();
    }
}
