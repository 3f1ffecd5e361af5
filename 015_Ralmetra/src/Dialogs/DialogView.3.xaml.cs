using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogView : DialogPage
    {
    }
}
