/*
 * Code-behind for a compiled XAML view that only loads its markup.
 */
using Ralmetra.Controls;

namespace Ralmetra.Shelf.Publication.PresentationMode;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class PhoneView : NoSpacingGrid {
    public PhoneView() {
        // Without this call, the markup's children are never created.
        InitializeComponent();
    }
}
