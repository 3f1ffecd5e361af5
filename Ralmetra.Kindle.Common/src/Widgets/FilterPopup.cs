/*
 * Shows four checkboxes, all checked at start, and passes each box's new state to its own
 * constructor callback. After each change it recomputes which of the other boxes may be toggled,
 * so the last checked box is disabled and cannot be unchecked through the popup. SetInitState
 * loads the boxes from a DeviceBookStatus flag set and applies the same rule by counting checked
 * boxes. Presses on the popup itself are marked handled, and Dispose detaches every handler the
 * constructor attached.
 */
using System;
using Ralmetra.Kindle.Common.Models;

namespace Ralmetra.Kindle.Common.Widgets
{
  public class FilterPopup : Xwt.VBox
  {
    private const int HorizontalMargin = 10;
    /// <summary>
    /// Gap below each checkbox; only the first box has TopMargin above it, the rest have 0.
    /// </summary>
    private const int VerticalMargin = 8;

    private const int CheckboxSpacing = 6;

    private const int CornerRadius = 4;

    private const int TopMargin = 16;

    /// <summary>
    /// Inset of the white content box, leaving a one-pixel translucent border.
    /// </summary>
    private const int BorderWidth = 1;

    private readonly Action<bool> _onNewCheckChanged;
    private readonly Action<bool> _onInPreparingCheckChanged;
    private readonly Action<bool> _onOnDeviceCheckChanged;
    private readonly Action<bool> _onRemovedFromDeviceCheckChanged;

    private readonly CustomCheckBox _newCheckbox;
    private readonly CustomCheckBox _inPreparingCheckbox;
    private readonly CustomCheckBox _onDeviceCheckbox;
    private readonly CustomCheckBox _removedCheckbox;

    public FilterPopup(Action<bool> onNewCheckChanged,
      Action<bool> onInPreparingCheckChanged,
      Action<bool> onOnDeviceCheckChanged,
      Action<bool> onRemovedFromDeviceCheckChanged)
    {
      // All four callbacks are required; any null throws before widgets are built.
      _onNewCheckChanged = onNewCheckChanged ?? throw new ArgumentNullException(nameof(onNewCheckChanged));
      _onInPreparingCheckChanged = onInPreparingCheckChanged ?? throw new ArgumentNullException(nameof(onInPreparingCheckChanged));
      _onOnDeviceCheckChanged = onOnDeviceCheckChanged ?? throw new ArgumentNullException(nameof(onOnDeviceCheckChanged));
      _onRemovedFromDeviceCheckChanged = onRemovedFromDeviceCheckChanged ?? throw new ArgumentNullException(nameof(onRemovedFromDeviceCheckChanged));

      BackgroundColor = Resources.Black20Transparent;
      BackgroundCornerRadius = CornerRadius;
      Cursor = Xwt.CursorType.Hand;

      Xwt.VBox content = new Xwt.VBox()
      {
        Margin = BorderWidth,
        BackgroundColor = Resources.WhiteColor,
        BackgroundCornerRadius = CornerRadius
      };

      // Each checkbox is subscribed, then its Content, not the checkbox object, is packed into the
      // layout.
      _newCheckbox = CreateCheckbox(Ralmetra.Kindle.Resources.TextResources.FilterNew, new Xwt.WidgetSpacing(
        HorizontalMargin,
        TopMargin,
        HorizontalMargin,
        VerticalMargin));
      _newCheckbox.Checked += OnNewCheckChanged;
      content.PackStart(_newCheckbox.Content);

      _inPreparingCheckbox = CreateCheckbox(Ralmetra.Kindle.Resources.TextResources.FilterInPreparing, new Xwt.WidgetSpacing(
        HorizontalMargin,
        0,
        HorizontalMargin,
        VerticalMargin));
      _inPreparingCheckbox.Checked += OnInPreparingCheckChanged;
      content.PackStart(_inPreparingCheckbox.Content);

      _onDeviceCheckbox = CreateCheckbox(Ralmetra.Kindle.Resources.TextResources.FilterOnDevice, new Xwt.WidgetSpacing(
        HorizontalMargin,
        0,
        HorizontalMargin,
        VerticalMargin));
      _onDeviceCheckbox.Checked += OnOnDeviceCheckChanged;
      content.PackStart(_onDeviceCheckbox.Content);

      _removedCheckbox = CreateCheckbox(Ralmetra.Kindle.Resources.TextResources.FilterRemoved, new Xwt.WidgetSpacing(
        HorizontalMargin,
        0,
        HorizontalMargin,
        VerticalMargin));
      _removedCheckbox.Checked += OnRemovedCheckChanged;
      content.PackStart(_removedCheckbox.Content);

      PackStart(content, true);

      ButtonPressed += OnButtonPressedOnPopup;
    }

    /// <summary>
    /// Marks every press on the popup as handled. The callbacks are driven only by the checkboxes'
    /// Checked events.
    /// </summary>
    private void OnButtonPressedOnPopup(object sender, Xwt.ButtonEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Every box starts checked, in the Arial 14 resource font with 6 pixels between box and text.
    /// </summary>
    private static CustomCheckBox CreateCheckbox(string text, Xwt.WidgetSpacing margin)
    {
      return new CustomCheckBox(true)
      {
        Text = text,
        Margin = margin,
        Font = Resources.FontArial14,
        Spacing = CheckboxSpacing,
        State = true
      };
    }

    /// <summary>
    /// Reports the new state, then sets the other three boxes' enabled state. If this box became
    /// checked, or two or more of the others are checked, all three are enabled. Otherwise at most
    /// one other box is checked: it is disabled, and the unchecked ones are enabled. Example: New
    /// is unchecked with only OnDevice still checked, so OnDevice is disabled while Removed and
    /// InPreparing are enabled.
    /// </summary>
    private void OnNewCheckChanged(object sender, CheckboxChangesEventArgs e)
    {
      _onNewCheckChanged(e.State);

      if (e.State || AtLeastTwoChecked(_removedCheckbox.State, _inPreparingCheckbox.State, _onDeviceCheckbox.State))
      {
        _removedCheckbox.IsEnabled = true;
        _inPreparingCheckbox.IsEnabled = true;
        _onDeviceCheckbox.IsEnabled = true;
      }
      else
      {
        _removedCheckbox.IsEnabled = !_removedCheckbox.State;
        _inPreparingCheckbox.IsEnabled = !_inPreparingCheckbox.State;
        _onDeviceCheckbox.IsEnabled = !_onDeviceCheckbox.State;
      }
    }

    /// <summary>
    /// Same rule as OnNewCheckChanged, with InPreparing as the changed box.
    /// </summary>
    private void OnInPreparingCheckChanged(object sender, CheckboxChangesEventArgs e)
    {
      _onInPreparingCheckChanged(e.State);

      if (e.State || AtLeastTwoChecked(_removedCheckbox.State, _newCheckbox.State, _onDeviceCheckbox.State))
      {
        _removedCheckbox.IsEnabled = true;
        _newCheckbox.IsEnabled = true;
        _onDeviceCheckbox.IsEnabled = true;
      }
      else
      {
        _removedCheckbox.IsEnabled = !_removedCheckbox.State;
        _newCheckbox.IsEnabled = !_newCheckbox.State;
        _onDeviceCheckbox.IsEnabled = !_onDeviceCheckbox.State;
      }
    }

    /// <summary>
    /// Same rule as OnNewCheckChanged, with OnDevice as the changed box.
    /// </summary>
    private void OnOnDeviceCheckChanged(object sender, CheckboxChangesEventArgs e)
    {
      _onOnDeviceCheckChanged(e.State);

      if (e.State || AtLeastTwoChecked(_removedCheckbox.State, _newCheckbox.State, _inPreparingCheckbox.State))
      {
        _removedCheckbox.IsEnabled = true;
        _newCheckbox.IsEnabled = true;
        _inPreparingCheckbox.IsEnabled = true;
      }
      else
      {
        _removedCheckbox.IsEnabled = !_removedCheckbox.State;
        _newCheckbox.IsEnabled = !_newCheckbox.State;
        _inPreparingCheckbox.IsEnabled = !_inPreparingCheckbox.State;
      }
    }

    /// <summary>
    /// Same rule as OnNewCheckChanged, with Removed as the changed box.
    /// </summary>
    private void OnRemovedCheckChanged(object sender, CheckboxChangesEventArgs e)
    {
      _onRemovedFromDeviceCheckChanged(e.State);

      if (e.State || AtLeastTwoChecked(_inPreparingCheckbox.State, _newCheckbox.State, _onDeviceCheckbox.State))
      {
        _inPreparingCheckbox.IsEnabled = true;
        _newCheckbox.IsEnabled = true;
        _onDeviceCheckbox.IsEnabled = true;
      }
      else
      {
        _inPreparingCheckbox.IsEnabled = !_inPreparingCheckbox.State;
        _newCheckbox.IsEnabled = !_newCheckbox.State;
        _onDeviceCheckbox.IsEnabled = !_onDeviceCheckbox.State;
      }
    }

    /// <summary>
    /// Maps the flags onto the boxes, e.g. New | LoadedOnDevice checks only those two. Setting
    /// State may fire Checked handlers; enabled states are then set so a sole checked box stays locked.
    /// </summary>
    public void SetInitState(DeviceBookStatus status)
    {
      _newCheckbox.State = (status & DeviceBookStatus.New) != 0;
      _inPreparingCheckbox.State = (status & DeviceBookStatus.InPreparing) != 0;
      _onDeviceCheckbox.State = (status & DeviceBookStatus.LoadedOnDevice) != 0;
      _removedCheckbox.State = (status & DeviceBookStatus.RemovedFromDevice) != 0;

      // Example: a status of InPreparing alone gives a count of 1, so only the InPreparing box is
      // disabled. With zero or two or more checked, every box is enabled.
      int checkedCount = (_newCheckbox.State ? 1 : 0) + (_inPreparingCheckbox.State ? 1 : 0)
        + (_onDeviceCheckbox.State ? 1 : 0) + (_removedCheckbox.State ? 1 : 0);
      _newCheckbox.IsEnabled = checkedCount != 1 || !_newCheckbox.State;
      _inPreparingCheckbox.IsEnabled = checkedCount != 1 || !_inPreparingCheckbox.State;
      _onDeviceCheckbox.IsEnabled = checkedCount != 1 || !_onDeviceCheckbox.State;
      _removedCheckbox.IsEnabled = checkedCount != 1 || !_removedCheckbox.State;
    }

    /// <summary>
    /// Majority of three. If the first two agree, their value decides; otherwise the third breaks
    /// the tie. (true, false, true) gives true, and (false, false, true) gives false.
    /// </summary>
    private static bool AtLeastTwoChecked(bool first, bool second, bool third)
    {
      return first == second ? first : third;
    }

    /// <summary>
    /// Detaches the four Checked handlers and the popup press handler before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _newCheckbox.Checked -= OnNewCheckChanged;
        _inPreparingCheckbox.Checked -= OnInPreparingCheckChanged;
        _onDeviceCheckbox.Checked -= OnOnDeviceCheckChanged;
        _removedCheckbox.Checked -= OnRemovedCheckChanged;
        ButtonPressed -= OnButtonPressedOnPopup;
      }

      base.Dispose(disposing);
    }
  }
}
