using Ralmetra.Constants;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;

namespace Ralmetra.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialogView : DialogPage
{
}
