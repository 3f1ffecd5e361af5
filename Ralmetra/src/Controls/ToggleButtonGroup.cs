/*
 * Makes the ToggleButton children of a linear layout act as a single-choice group. Attaching hooks
 * their clicks; a click unchecks all of them, checks the pressed one, stores it in SelectItem and
 * reports it through OnItemChange.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Ralmetra.Controls
{
  public class ToggleButtonGroup : LinearLayout
  {
    public ToggleButton SelectItem;
    public Action<ToggleButton, int> OnItemChange;
    protected bool _enabled = true;
    public bool IsEnabled
    {
      get { return _enabled; }
      set
      {
        _enabled = value;
      }
    }

    public ToggleButtonGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

    void Initialize()
    {
    }

    protected override void OnAttachedToWindow()
    {
      base.OnAttachedToWindow();
      for (var i = 0; i < ChildCount; ++i)
      {
        var btn = GetChildAt(i);
        if (btn is ToggleButton)
        {
          (btn as ToggleButton).Click -= ClickToggleButton;
          (btn as ToggleButton).Click += ClickToggleButton;
        }
      }
    }

    void ClickToggleButton(object sender, EventArgs e)
    {
      if (!IsEnabled)
        return;

      ToggleButton tb = sender as ToggleButton;
      SelectItem = tb;

      for (int i = 0; i < ChildCount; i++)
      {
        var v = GetChildAt(i);
        if (v is ToggleButton)
        {
          (v as ToggleButton).Checked = false;
        }
      }

      // The loop above has also unchecked tb, so this reduces to OnItemChange being set. The index
      // is halved because buttons are expected at even child positions: child 4 reports item 2.
      if (!tb.Checked && OnItemChange != null)
      {
        int ind = IndexOfChild(tb);
        OnItemChange(tb, ind / 2);
      }

      tb.Checked = true;
    }

    /// <summary>
    /// Ustawienie przycisku za pomoca index
    /// </summary>
    public void SetIndex(int id)
    {
      // Only checks the button; other buttons keep their state, and SelectItem and OnItemChange
      // are untouched.
      if (ChildCount > id * 2)
      {
        ToggleButton but = GetChildAt(id * 2) as ToggleButton;
        but.Checked = true;
      }
    }
  }
}
