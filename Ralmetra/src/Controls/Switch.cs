/*
 * Builds a segmented control of text buttons in which one changeable button is highlighted at a
 * time. Callers add buttons with AddButton, then call Initialize, which places them in the frame
 * layout, hooks their clicks to HandleClick and highlights the default. HandleClick finds the
 * pressed entry; for a changeable button it restyles every button by position (left end, inside,
 * right end) and active state, then runs the entry's action. ClickPrevious and ClickNext move the
 * highlight by one through the same path. NewButtons pairs each SwitchButton with its action, and
 * SwitchButton inflates one segment's layout, stretched or not.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = global::Android.Graphics.Color;
using View = global::Android.Views.View;

namespace Ralmetra.Controls
{
  /// <summary>
  /// A value type: FirstOrDefault on the list yields a default with a null Button when nothing
  /// matches, and copies taken from the list do not write back into it.
  /// </summary>
  public struct NewButtons
  {
    public SwitchButton Button { get; set; }
    public Action<Object, EventArgs> ClickAction { get; set; }
  }

  public class SwitchButton : RelativeLayout
  {
    public FontButton ImageButton
    {
      get { return FindViewById<FontButton>(Resource.Id.settings_buttons_button6); }
    }

    /// <summary>
    /// Buttons that are not changeable run their action without taking the highlight.
    /// </summary>
    public bool Changeable { get; set; }
    public SwitchButton(Context context, bool stretch) : base(context)
    {
      if (stretch)
        View.Inflate(context, Resource.Layout.settings_switch_button_layout_stretch, this);
      else
        View.Inflate(context, Resource.Layout.settings_switch_button_layout, this);
    }
  }

  public class Switch : RelativeLayout
  {
    private bool _isEnabled = true;

    public SwitchButton ActiveButton
    {
      get
      {
        return _active;
      }
    }

    public bool IsEnabled
    {
      get { return _isEnabled; }
      set
      {
        _isEnabled = value;
      }
    }

    protected LinearLayout ButtonLayout
    {
      get { return FindViewById<LinearLayout>(Resource.Id.settings_switch_button_frame); }
    }

    public List<NewButtons> Buttons { get; private set; }

    private SwitchButton _active;
    private bool _stretched;
    private float _fontSize;
    private Color _activeTextColor;
    private Color _inactiveTextColor;

    public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
    {
      _activeTextColor = new Color(ContextCompat.GetColor(context, Resource.Color.switch_text_active));
      _inactiveTextColor = new Color(ContextCompat.GetColor(context, Resource.Color.ralmetraWhite));

      var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.Switch);
      _stretched = a.GetBoolean(Resource.Styleable.Switch_stretched, false);
      float sDensity = Resources.DisplayMetrics.Density;
      // The dimension is read in pixels and divided by the display density before it is assigned
      // to each button's TextSize.
      _fontSize = a.GetDimension(Resource.Styleable.Switch_switch_font_size, Resources.GetDimension(Resource.Dimension.switch_font_size)) / sDensity;

      LayoutInflater.From(context).Inflate(Resource.Layout.settings_switch_button, this);
      Buttons = new List<NewButtons>();
    }

    /// <summary>
    /// Przechodzi do poprzedniego przycisku
    /// </summary>
    /// <returns>Czy znaleziono poprzedni</returns>
    public bool ClickPrevious()
    {
      if (_active == null)
        return false;

      // Returns false when the active button is first or not in the list; otherwise the previous
      // button is clicked with non-null args, so its action runs.
      int ind = Buttons.FindIndex((btn) => { return btn.Button == _active; });
      if (ind > 0)
      {
        HandleClick(Buttons[ind - 1].Button.ImageButton, EventArgs.Empty);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Przechodzi do następnego przycisku
    /// </summary>
    /// <returns>Czy znaleziono następny</returns>
    public bool ClickNext()
    {
      if (_active == null)
        return false;

      int ind = Buttons.FindIndex((btn) => { return btn.Button == _active; });
      // Requires the active button to be in the list and not last.
      if (ind >= 0 && ind + 1 != Buttons.Count)
      {
        HandleClick(Buttons[ind + 1].Button.ImageButton, EventArgs.Empty);
        return true;
      }
      return false;
    }

    private void HandleClick(object sender, EventArgs e)
    {
      if (!IsEnabled)
        return;

      var imgButton = sender as FontButton;

      SwitchButton button = null;
      if (imgButton != null)
        button = Buttons.FirstOrDefault((x) => { return x.Button.ImageButton.Tag == imgButton.Tag; }).Button;

      if (button != null)
      {
        bool invokeEvent = true;

        // Only changeable buttons move the highlight; pressing the already active one returns
        // without running its action.
        if (button.Changeable)
        {
          if (_active == button)
          {
            invokeEvent = false;
            return;
          }
          _active = button;

          for (int i = 0; i < Buttons.Count; i++)
          {
            if (Buttons[i].Button != button)
            {
              // Position picks the end-cap or middle drawable: index 0 is left, the last index is
              // right, and the rest are inside. With a single button, index 0 takes the left
              // style.
              if (i == 0)
                SetLeftInactiveButton(Buttons[i].Button);
              else if (i == Buttons.Count - 1)
                SetRightInactiveButton(Buttons[i].Button);
              else
                SetInsideInactiveButton(Buttons[i].Button);
            }
            else
            {
              if (i == 0)
                SetLeftActiveButton(Buttons[i].Button);
              else if (i == Buttons.Count - 1)
                SetRightActiveButton(Buttons[i].Button);
              else
                SetInsideActiveButton(Buttons[i].Button);
            }
          }
        }

        if (invokeEvent)
        {
          // Unlike the lookup above, this one compares the button instance itself rather than its
          // Tag.
          var b = Buttons.FirstOrDefault((x) => { return x.Button.ImageButton.Equals(sender); });
          // A null EventArgs skips the action, so Default changes the highlight silently, while
          // clicks and ClickPrevious/ClickNext pass non-null args. The action receives this Switch
          // as sender.
          if (b.ClickAction != null && e != null)
            b.ClickAction(this, null);
        }
      }
    }

    public void Initialize(int def = 0, bool clickActive = false)
    {
      ButtonLayout.RemoveAllViews();

      // An out-of-range default falls back to the first button with clickActive off: with three
      // buttons, def 5 behaves like Initialize(0, false).
      if (Buttons.Count > 0 && def >= Buttons.Count)
      {
        Initialize(0, false);
        return;
      }

      for (int i = 0; i < Buttons.Count; i++)
      {
        ButtonLayout.AddView(Buttons[i].Button);
        Buttons[i].Button.ImageButton.Click += HandleClick;

        if (i == 0)
          SetLeftInactiveButton(Buttons[i].Button);
        else if (i == Buttons.Count - 1)
          SetRightInactiveButton(Buttons[i].Button);
        else
          SetInsideInactiveButton(Buttons[i].Button);
      }

      if (Buttons.Count > 0)
      {
        // _active is set directly, so the default's action runs only when clickActive is true.
        _active = Buttons[def].Button;

        if (def == 0)
          SetLeftActiveButton(Buttons[def].Button);
        else if (def == Buttons.Count - 1)
          SetRightActiveButton(Buttons[def].Button);
        else
          SetInsideActiveButton(Buttons[def].Button);
      }

      // -2 is WRAP_CONTENT for both width and height.
      ButtonLayout.LayoutParameters = new LinearLayout.LayoutParams(-2, -2);

      if (clickActive)
      {
        // Here the action receives the NewButtons entry as sender, not this Switch.
        if (Buttons[def].ClickAction != null)
          Buttons[def].ClickAction(Buttons[def], null);
      }
    }

    public void ClearButtons()
    {
      ButtonLayout.RemoveAllViews();
      // Only entries with an action are disposed. btn is a copy of the struct, so nulling its
      // ClickAction leaves the list entry unchanged until Buttons.Clear removes it.
      for (var i = 0; i < Buttons.Count; ++i)
        if (Buttons[i].ClickAction != null)
        {
          var btn = Buttons[i];
          btn.ClickAction = null;
          btn.Button.Dispose();
        }
      Buttons.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      // Buttons stay in the list here; they are disposed the same way as in ClearButtons.
      for (var i = 0; i < Buttons.Count; ++i)
        if (Buttons[i].ClickAction != null)
        {
          var btn = Buttons[i];
          btn.ClickAction = null;
          btn.Button.Dispose();
        }

      base.Dispose(disposing);
    }

    public void AddButton(string Text, Action<Object, EventArgs> action, bool changeable = true)
    {
      var sb = new SwitchButton(Context, _stretched);
      // -2 wraps content, and weight 1 lets the buttons share spare width equally.
      sb.LayoutParameters = new TableLayout.LayoutParams(-2, -2, 1.0f);
      sb.ImageButton.Tag = Text;
      sb.ImageButton.Text = Text;
      sb.ImageButton.TextSize = _fontSize;
      sb.Changeable = changeable;

      NewButtons btn = new NewButtons();
      btn.Button = sb;
      btn.ClickAction = action;

      Buttons.Add(btn);
    }

    public void Default(int i)
    {
      // Out-of-range indexes are ignored.
      if (Buttons.Count > i)
        HandleClick(Buttons[i].Button.ImageButton, null);
    }

    private void SetLeftActiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchLeftOn);
      SetActiveButtonTextColor(button);
    }

    private void SetLeftInactiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchLeftOff);
      SetInactiveButtonTextColor(button);
    }

    private void SetRightActiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchRightOn);
      SetActiveButtonTextColor(button);
    }

    private void SetRightInactiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchRightOff);
      SetInactiveButtonTextColor(button);
    }

    private void SetInsideActiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchCenterOn);
      SetActiveButtonTextColor(button);
    }

    private void SetInsideInactiveButton(SwitchButton button)
    {
      SetButtonBackground(button, SwitchCenterOff);
      SetInactiveButtonTextColor(button);
    }

    private void SetButtonBackground(SwitchButton button, Drawable drawable)
    {
      // The Background setter exists from API 16; older versions use SetBackgroundDrawable.
      if ((int)Build.VERSION.SdkInt >= 16)
        button.ImageButton.Background = drawable;
      else
        button.ImageButton.SetBackgroundDrawable(drawable);
    }

    private void SetActiveButtonTextColor(SwitchButton button)
    {
      button.ImageButton.SetTextColor(_activeTextColor);
    }

    private void SetInactiveButtonTextColor(SwitchButton button)
    {
      button.ImageButton.SetTextColor(_inactiveTextColor);
    }

    /// <summary>
    /// Each of these properties loads its drawable from resources on every access.
    /// </summary>
    private Drawable SwitchLeftOn
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchLeftOn); }
    }
    private Drawable SwitchLeftOff
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchLeftOff); }
    }
    private Drawable SwitchRightOn
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchRightOn); }
    }
    private Drawable SwitchRightOff
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchRightOff); }
    }
    private Drawable SwitchCenterOff
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchCenterOff); }
    }
    private Drawable SwitchCenterOn
    {
      get { return ContextCompat.GetDrawable(Context, Resource.Drawable.SwitchCenterOn); }
    }
  }
}
