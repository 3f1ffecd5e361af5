#nullable enable
using System.Diagnostics.CodeAnalysis;
using Ralmetra.MobileUI;
using Ralmetra.MobileUI.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Controls.Xaml;
using Prism.Navigation;

namespace Ralmetra.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	
	public partial class DialogView : DialogPage
	{
	}
}
