using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The frame a dialog's card stands in, centred on the popup; the platform handler sizes it to
/// the dialog width.
/// </summary>
public class DialogFrame : ContentView
{
}

/// <summary>
/// The row of a dialog's action buttons.
/// </summary>
public class DialogActionStack : StackLayout
{
}

/// <summary>
/// A flat text button of a dialog's action row.
/// </summary>
public class DialogButton : Button
{
}
