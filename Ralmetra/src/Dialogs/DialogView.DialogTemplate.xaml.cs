/*
 * Builds in code the visual tree for a dialog: a transparent DialogFrame holding a styled, rounded
 * Border whose three-row Grid shows a title, a message, optional custom content and a horizontal
 * stack of negative and positive buttons. Every text, visibility and command is bound to a path
 * under Model on the inherited binding context. The tree can therefore be built before any model
 * exists and filled in once one is set. Styles and converters come by key from the application's
 * resources, either as dynamic links or through FindResource.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Dialogs;

public partial class DialogView : DialogPage
{
  private sealed partial class DialogTemplate
  {
    internal object LoadDataTemplate()
    {
      var frame = new DialogFrame();
      frame.BackgroundColor = Colors.Transparent;

      var border = new Border();
      // Linked with SetDynamicResource rather than read once, so replacing DialogFrameStyle in the
      // resources later also restyles this border.
      border.SetDynamicResource(VisualElement.StyleProperty, "DialogFrameStyle");
      border.HorizontalOptions = LayoutOptions.Fill;
      border.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(4.0) };

      var grid = new Grid { RowSpacing = 0.0 };
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

      var title = new Label();
      title.SetDynamicResource(VisualElement.StyleProperty, "DialogTitleStyle");
      Grid.SetRow(title, 0);
      title.Margin = new Thickness(24.0, 24.0, 24.0, 0.0);
      // The title is hidden when Model.Title is empty, so its 24-unit top margin takes no space.
      // If the converter key is missing, FindResource returns null and the binding has no
      // converter.
      title.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.Title", converter: (IValueConverter)FindResource("NotEmptyStringConverter")));
      title.SetBinding(Label.TextProperty, new Binding("Model.Title"));
      grid.Children.Add(title);

      var message = new Label();
      // Each label and button hides itself through the same converter, so a model that leaves
      // Message empty collapses row 1.
      message.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.Message", converter: (IValueConverter)FindResource("NotEmptyStringConverter")));
      Grid.SetRow(message, 1);
      message.Margin = new Thickness(24.0, 20.0, 24.0, 0.0);
      message.HorizontalOptions = LayoutOptions.Start;
      message.VerticalOptions = LayoutOptions.Fill;
      message.SetBinding(Label.TextProperty, new Binding("Model.Message"));
      message.SetDynamicResource(VisualElement.StyleProperty, "DialogContentStyle");
      grid.Children.Add(message);

      var content = new ContentView();
      Grid.SetRow(content, 2);
      content.Margin = new Thickness(24.0, 20.0, 24.0, 24.0);
      content.HorizontalOptions = LayoutOptions.Fill;
      content.VerticalOptions = LayoutOptions.Fill;
      // Custom content is shown only when Model.Content is not null, and is otherwise collapsed
      // with its margins.
      content.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.Content", converter: (IValueConverter)FindResource("NotNullToBoolConverter")));
      content.SetBinding(ContentView.ContentProperty, new Binding("Model.Content"));
      grid.Children.Add(content);

      var actions = new DialogActionStack();
      actions.SetValue(StackBase.SpacingProperty, 8.0);
      // The stack shares row 2 with the content view. End alignment on both axes pins the
      // 68-unit-high stack to the bottom-right of that cell.
      actions.SetValue(Grid.RowProperty, 2);
      actions.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
      actions.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
      actions.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
      actions.SetValue(VisualElement.HeightRequestProperty, 68.0);
      // Right padding is 8 on Android and 24 on iOS. Every other platform gets a zero Thickness.
      actions.SetValue(Microsoft.Maui.Controls.Layout.PaddingProperty,
        DeviceInfo.Platform == DevicePlatform.Android ? new Thickness(0.0, 8.0, 8.0, 8.0)
        : DeviceInfo.Platform == DevicePlatform.iOS ? new Thickness(0.0, 8.0, 24.0, 8.0)
        : default(Thickness));

      var negativeButton = new DialogButton();
      negativeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.NegativeText", converter: (IValueConverter)FindResource("NotEmptyStringConverter")));
      // Read once here rather than linked dynamically, so later resource changes are not picked
      // up. A missing key sets Style to null.
      negativeButton.Style = (Style)FindResource("DialogButtonStyle");
      negativeButton.SetBinding(Button.TextProperty, new Binding("Model.NegativeText"));
      negativeButton.SetBinding(DialogButton.CommandProperty, new Binding("Model.NegativeCommand"));
      // A fixed UiId lets automation find each button regardless of its bound text.
      negativeButton.SetValue(Automation.UiIdProperty, UiId.NegativeButton);
      actions.Children.Add(negativeButton);

      var positiveButton = new DialogButton();
      positiveButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.PositiveText", converter: (IValueConverter)FindResource("NotEmptyStringConverter")));
      positiveButton.Style = (Style)FindResource("DialogButtonStyle");
      positiveButton.SetBinding(Button.TextProperty, new Binding("Model.PositiveText"));
      positiveButton.SetBinding(DialogButton.CommandProperty, new Binding("Model.PositiveCommand"));
      // One description for every platform now: the second binding (the visible button text)
      // replaces the first.
      positiveButton.SetBinding(Ralmetra.Controls.Effects.Accessibility.DescriptionProperty, new Binding("Model.PositiveTextDescription"));
      positiveButton.SetBinding(Ralmetra.Controls.Effects.Accessibility.DescriptionProperty, new Binding("Model.PositiveText"));
      positiveButton.SetValue(Automation.UiIdProperty, UiId.PositiveButton);
      actions.Children.Add(positiveButton);

      grid.Children.Add(actions);
      border.Content = grid;
      // The Border is the frame's single child, and the frame is returned as the template's root.
      frame.SetValue(ContentView.ContentProperty, border);
      return frame;
    }

    private static object FindResource(string key)
    {
      // Without a running Application or a matching key the lookup gives null instead of throwing.
      if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
        return value;
      return null;
    }
  }
}
