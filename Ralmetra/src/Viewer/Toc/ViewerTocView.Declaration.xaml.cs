using Ralmetra.Mobile.UI;
using Microsoft.Maui.Controls.Shapes;

namespace Ralmetra.Viewer.Toc;

public partial class ViewerTocView : ContentView, IDisposable
{
}
