/*
 * Code-behind for the car-mode view; its only logic is a constructor that builds the view from its
 * XAML markup.
 */
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.I18n;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.UI;
using Ralmetra.Player;
using Ralmetra.Theme;
using Microsoft.Extensions.DependencyInjection;

namespace Ralmetra.Player.CarMode
{
    public partial class CarModeView
    {
        public CarModeView()
        {
            // Must run first in the constructor so that elements declared in the markup exist
            // before any other code touches them.
            InitializeComponent();
        }
    }
}
