using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Localization;
using Ralmetra.Viewer.Font;
using Button = Microsoft.Maui.Controls.Button;
using Label = Microsoft.Maui.Controls.Label;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// The main page of the reader settings, bound to an IBasicReaderSettingsViewModel: the reader
    /// modes, smaller and larger text, the ways to the font, margin, line spacing and alignment
    /// lists (with the values chosen), the brightness and whether the reader follows the app's theme.
    /// </summary>
    public class MainReaderSettingsView : ContentView
    {
        public MainReaderSettingsView()
        {
            var modes = new HorizontalStackLayout();
            BindableLayout.SetItemTemplate(modes, new DataTemplate(() =>
            {
                var mode = new Button();
                mode.SetBinding(Button.TextProperty, new Binding(nameof(ReaderModeModel.ReaderMode)));
                mode.SetBinding(Button.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(IBasicReaderSettingsViewModel.SwitchReaderModeCommand)}", source: this));
                mode.SetBinding(Button.CommandParameterProperty, new Binding("."));
                return mode;
            }));
            modes.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(IBasicReaderSettingsViewModel.ReaderModes)));

            var fontSize = new HorizontalStackLayout
            {
                CommandButton("A-", nameof(IBasicReaderSettingsViewModel.DecreaseFontSizeCommand)),
                CommandButton("A+", nameof(IBasicReaderSettingsViewModel.IncreaseFontSizeCommand))
            };

            var systemBrightness = new Switch();
            systemBrightness.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IBasicReaderSettingsViewModel.UseSystemBrightness), BindingMode.TwoWay));
            var brightness = new Slider { Minimum = 0, Maximum = 100 };
            brightness.SetBinding(Slider.ValueProperty, new Binding(nameof(IBasicReaderSettingsViewModel.Brightness), BindingMode.TwoWay));
            var appTheme = new Switch();
            appTheme.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IBasicReaderSettingsViewModel.UseAppTheme), BindingMode.TwoWay));

            Content = new VerticalStackLayout
            {
                modes,
                fontSize,
                ListRow(StringResources.MainReaderSettingsViewFont, nameof(IBasicReaderSettingsViewModel.NavigateToFontListCommand), $"{nameof(IBasicReaderSettingsViewModel.FontSettings)}.{nameof(IViewerFontSettings.CurrentFont)}.{nameof(ViewerFont.DisplayName)}"),
                ListRow(StringResources.MainReaderSettingsViewMargins, nameof(IBasicReaderSettingsViewModel.NavigateToMarginListCommand), nameof(IBasicReaderSettingsViewModel.Margins)),
                ListRow(StringResources.MainReaderSettingsViewLineSpacing, nameof(IBasicReaderSettingsViewModel.NavigateToLineSpacingListCommand), nameof(IBasicReaderSettingsViewModel.LineSpacing)),
                ListRow(StringResources.MainReaderSettingsViewTextAlignment, nameof(IBasicReaderSettingsViewModel.NavigateToTextAlignmentListCommand), nameof(IBasicReaderSettingsViewModel.TextAlignment)),
                new HorizontalStackLayout { SectionLabel("System brightness"), systemBrightness },
                brightness,
                new HorizontalStackLayout { SectionLabel("App theme"), appTheme }
            };
        }

        private static Button CommandButton(string text, string command)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, new Binding(command));
            return button;
        }

        /// <summary>
        /// A way to one list, with the value chosen there when the list has one to show.
        /// </summary>
        private static View ListRow(string text, string command, string value)
        {
            var row = new HorizontalStackLayout { CommandButton(text, command) };
            if (value != null)
            {
                var valueLabel = SectionLabel(string.Empty);
                valueLabel.SetBinding(Label.TextProperty, new Binding(value));
                row.Add(valueLabel);
            }

            return row;
        }

        private static Label SectionLabel(string text)
        {
            var label = new Label { Text = text };
            label.SetDynamicResource(StyleProperty, "SectionLabelStyle");
            return label;
        }
    }
}
