// SCAFFOLD (round 4 only): stands for 015's reader page until the viewer branch writes it; delete with it.
namespace Ralmetra.Viewer { public class ViewerView : Microsoft.Maui.Controls.ContentPage { public Optional.Option<object> ViewerOnBoardingService => default; } }
