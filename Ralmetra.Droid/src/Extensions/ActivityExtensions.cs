/*
 * Handles the end of a touch for an activity. If the finger moved less than 200 pixels on both
 * axes from the recorded touch-down point, the touch counts as a tap. A tap outside a focused
 * EditText clears its focus, then hides the soft keyboard after a short delay unless another
 * EditText has taken focus. With no focused EditText, the keyboard is hidden through the window's
 * decor view.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Optional;
using AndroidView = Android.Views.View;

namespace Ralmetra.Droid.Extensions;

public static class ActivityExtensions
{
  public static void HandleTouchUp(this Activity activity, MotionEvent ev, (float x, float y) lastTouchDown)
  {
    if (activity is null)
    {
      throw new ArgumentNullException(nameof(activity));
    }

    if (ev is null)
    {
      throw new ArgumentNullException(nameof(ev));
    }

    const int MinimumSwipeDistance = 200;

    if (Math.Abs(ev.GetX() - lastTouchDown.x) < MinimumSwipeDistance && Math.Abs(ev.GetY() - lastTouchDown.y) < MinimumSwipeDistance)
    {
      var currentFocusedView = activity.CurrentFocus;

      if (currentFocusedView is EditText editText)
      {
        var outRect = new Rect();
        editText.GetGlobalVisibleRect(outRect);

        // A tap inside the focused field's on-screen bounds keeps both its focus and the keyboard.
        if (outRect.Contains((int)ev.GetX(), (int)ev.GetY()))
          return;

        editText.ClearFocus();

        // After 150 ms, focus may already be on another EditText tapped in the same gesture, and
        // the keyboard then stays up.
        System.Reactive.Linq.Observable.Timer(KeyboardInputChangeDelay)
          .RunInUIObserveOnUI()
          .Subscribe(_ =>
          {
            if (activity.CurrentFocus is not EditText)
              editText.HideKeyboard(activity);
          });
      }
      else
      {
        activity
          .SomeNotNull()
          .GetDecorView()
          .MatchSome(v => v.HideKeyboard(activity));
      }
    }
  }

  public static Option<FrameLayout> GetDecorView(this Option<Activity> activity)
  {
    return activity
        .FlatMap(a => a.Window.SomeNotNull())
        .Map(window => (FrameLayout)window.DecorView);
  }

  private static readonly TimeSpan KeyboardInputChangeDelay = TimeSpan.FromMilliseconds(150);
}
