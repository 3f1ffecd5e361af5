using System;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.I18n;

namespace Ralmetra.MainMenu.LegalInfo;

public partial class DeleteAccountView : IDisposable
{
    public DeleteAccountView()
    {
        // Builds the XAML layout; bindings expect an IDeleteAccountViewModel as BindingContext.
        InitializeComponent();
    }
}
