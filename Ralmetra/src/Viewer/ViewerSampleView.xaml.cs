/*
 * Constructs the compiled XAML view, handing InitializeComponent and its name to the Benchmark
 * extension.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Viewer;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewerSampleView
{
	public ViewerSampleView()
	{
		// nameof keeps the passed label matching the method even if it is renamed.
		this.Benchmark(nameof(InitializeComponent), InitializeComponent);
    }
}
