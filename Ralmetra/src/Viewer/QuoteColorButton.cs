using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Ralmetra.Controls.Effects;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// A round button of a quote colour: a tap runs Command with the Color; while IsToggled a ring
    /// around it shows the colour is the one in use. AutomationUiId names it for UI tests.
    /// </summary>
    public class QuoteColorButton : ContentView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(QuoteColorButton), Colors.Transparent,
                propertyChanged: (b, _, v) => ((QuoteColorButton)b)._dot.Fill = new SolidColorBrush((Color)v));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(QuoteColorButton));

        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(QuoteColorButton), false,
                propertyChanged: (b, _, v) => ((QuoteColorButton)b)._ring.IsVisible = (bool)v);

        public static readonly BindableProperty AutomationUiIdProperty =
            BindableProperty.Create(nameof(AutomationUiId), typeof(string), typeof(QuoteColorButton),
                propertyChanged: (b, _, v) =>
                {
                    if (System.Enum.TryParse<UiId>((string)v, out var uiId))
                    {
                        b.SetValue(Automation.UiIdProperty, uiId);
                    }
                });

        private readonly Ellipse _dot = new Ellipse { WidthRequest = 28, HeightRequest = 28, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        private readonly Ellipse _ring = new Ellipse { WidthRequest = 38, HeightRequest = 38, StrokeThickness = 2, Stroke = new SolidColorBrush(Colors.Gray), IsVisible = false };

        public QuoteColorButton()
        {
            WidthRequest = 48;
            HeightRequest = 48;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => Tap();
            GestureRecognizers.Add(tap);
            Content = new Grid { _ring, _dot };
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        public string AutomationUiId
        {
            get => (string)GetValue(AutomationUiIdProperty);
            set => SetValue(AutomationUiIdProperty, value);
        }

        /// <summary>
        /// Runs the command with this button's colour, when it can run.
        /// </summary>
        public void Tap()
        {
            if (Command?.CanExecute(Color) == true)
            {
                Command.Execute(Color);
            }
        }
    }
}
