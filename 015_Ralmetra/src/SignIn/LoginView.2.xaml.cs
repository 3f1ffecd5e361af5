using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.SignIn;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginView : ContentView, IDisposable
{
}
