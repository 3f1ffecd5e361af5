/*
 * Content view whose XAML markup is compiled at build time and loaded by its constructor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.ConnectKindle;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeviceNotFoundView : ContentView
{
	
	public DeviceNotFoundView()
	{
		// Builds the elements declared in the paired XAML; named elements are unset until this
		// runs.
		InitializeComponent();
	}
}
