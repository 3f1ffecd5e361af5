using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
{
}
