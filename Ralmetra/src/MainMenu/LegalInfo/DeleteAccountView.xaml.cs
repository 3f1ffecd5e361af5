/*
 * A content view for account deletion whose constructor, on iOS phones only, lifts the cancel and
 * delete buttons clear of the bottom safe area; Dispose delegates cleanup to TearDown.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Ralmetra.Extensions;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.I18n;

namespace Ralmetra.MainMenu.LegalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountView : ContentView, IDisposable
    {
        public DeleteAccountView()
        {
            InitializeComponent();

            if (DeviceInfo.Idiom == DeviceIdiom.Phone && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var insets = this.GetSafeAreaInsets();
                var lm = CancelButton.Margin;
                // Only the inset beyond the grid's bottom padding is added, e.g. margin 10, inset
                // 34, padding 16 gives 28; a smaller inset than padding shrinks the margin.
                var newLm = new Thickness(lm.Left, lm.Top, lm.Right, lm.Bottom + insets.Bottom - ContentGrid.Padding.Bottom);
                CancelButton.Margin = newLm;
                // Delete reuses Cancel's adjusted margin, replacing its own.
                DeleteButton.Margin = newLm;
            }
        }

        public void Dispose()
        {
            this.TearDown();
        }
    }
}
