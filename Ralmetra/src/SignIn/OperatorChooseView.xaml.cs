/*
 * A MAUI content view that loads its compiled XAML on construction and, on Dispose, tears down its
 * phone grid, strips the tablet grid's behaviors, then tears itself down.
 */
using Ralmetra.Controls.Effects;
using Ralmetra.Extensions;
using Ralmetra.I18n;
using Optional;
using System;

namespace Ralmetra.SignIn;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;

	
	[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OperatorChooseView : ContentView, IDisposable
{
  

    public OperatorChooseView()
    {
        InitializeComponent();
    }

    public void Dispose()
    {
        // SomeNotNull skips each grid's cleanup when that field is null.
        OperatorChooseGridPhone.SomeNotNull().MatchSome(operatorChooseGrid =>
        {
            operatorChooseGrid.TearDown();
        });
        OperatorChooseGridTablet.SomeNotNull().MatchSome(operatorChooseGrid =>
        {
            operatorChooseGrid.Behaviors.Clear();
        });
        // The view itself is handled after both grids.
        this.TearDown();
    }
}
