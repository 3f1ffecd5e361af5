using Ralmetra.Mobile.ColorScheme;
using Ralmetra.Mobile.Domain.Models;
using Ralmetra.Mobile.Domain.ViewModels.ViewerToc;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UITests.Common.Utils;
using Ralmetra.Viewer.Bookshelf;
using Microsoft.Maui.Controls.Shapes;

namespace Ralmetra.Viewer.Toc;

public partial class ViewerTocView : ContentView, IDisposable
{
}
