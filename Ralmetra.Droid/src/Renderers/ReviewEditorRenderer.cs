/*
 * Renders an Editor on Android as a scrollable text box with a transparent background. After setup
 * the renderer is also the native control's touch listener. While the editor has focus, touches
 * stop the parent from intercepting them, so the text scrolls inside a scrolling page instead of
 * the page moving. Losing focus hides the soft keyboard.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Optional;
using Optional.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using EditText = Android.Widget.EditText;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers;

public class ReviewEditorRenderer : EditorRenderer, View.IOnTouchListener
{
    protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
    {
        base.OnElementChanged(e);

        Control.SomeNotNull().MatchSome(control =>
        {
            // Overscroll and a vertical scroll bar are forced on so that overflowing text can be
            // scrolled within the box.
            control.OverScrollMode = OverScrollMode.Always;
            control.ScrollBarStyle = ScrollbarStyles.OutsideInset;
            control.VerticalScrollBarEnabled = true;
            
            control.SetOnTouchListener(this);

            // Replaces the native background with a plain transparent fill.
            GradientDrawable color = new GradientDrawable();
            color.SetColor((int) Xamarin.Forms.Color.Transparent.ToAndroid());
            control.SetBackgroundDrawable(color);

            control.FocusChange += ControlOnFocusChange;
        });
    }

    private void ControlOnFocusChange(object? sender, FocusChangeEventArgs e)
    {
        // Only losing focus hides the keyboard; gaining focus leaves it as it is.
        if (!e.HasFocus)
            HideKeyboard();
    }

    private void HideKeyboard()
    {
        // Each step may be absent; if the context or the input method service is null, nothing
        // happens.
        var context = Context.SomeNotNull();
        context
            .FlatMap(context =>
            {
                var manager = context.GetSystemService(Context.InputMethodService).SomeNotNull();
                return manager.Map(m => (InputMethodManager)m);
            })
            .MatchSome(manager => manager.HideSoftInputFromWindow(EditText.WindowToken, HideSoftInputFlags.None));
    }

    public bool OnTouch(View? v, MotionEvent? e)
    {
        var isFocused = Control
            .SomeNotNull()
            .Where(c => c.HasFocus);

        return isFocused
            .Match(_ =>
                {
                    // Asking the parent not to intercept keeps drags inside the editor rather than
                    // letting them scroll the enclosing view.
                    v.Parent?.RequestDisallowInterceptTouchEvent(true);
                    switch (e.ActionMasked)
                    {
                        // A scroll action hands interception back to the parent and is consumed.
                        // Every other action returns false, so the EditText still handles it
                        // normally.
                        case MotionEventActions.Scroll:
                            v.Parent?.RequestDisallowInterceptTouchEvent(false);
                            return true;
                    }
                    return false;
                },
                () => false);
    }
}
