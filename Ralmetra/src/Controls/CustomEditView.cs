/*
 * An EditText that shows a placeholder string as its real text, read from the first attribute of
 * its styleable. While the placeholder shows, input is plain text; the first typed characters
 * replace it and bring back the input type from layout, and clearing the field restores the
 * placeholder. The text-changed handler sets Text itself, which re-enters it, so the flag and text
 * comparisons stop loops.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Java.Lang;

namespace Ralmetra.Controls
{
    public class CustomEditView : EditText
    {
        public string Hint
        {
            get { return _hint; }
            set { _hint = value; }
        }

        private bool _visibilityHint;
        private string _hint = "hint";
        private global::Android.Text.InputTypes oldInputType;


        public CustomEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomEditView);
            Hint = a.GetString(0);

            Initialize();
        }

        public CustomEditView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomEditView);
            Hint = a.GetString(0);

            Initialize();


        }

        private void Initialize()
        {
            // Saved before being forced to plain text, so typing can later switch back to the type
            // set in layout.
            oldInputType = this.InputType;
            this.TextChanged += OnBeforeTextChange;
            this.Text = Hint;
            // The cursor goes after the placeholder so typed characters are appended to it, which
            // the handler relies on when slicing them out.
            this.SetSelection(this.Text.Length);
            this.InputType = global::Android.Text.InputTypes.ClassText;
            _visibilityHint = true;
        }

      

        private void OnBeforeTextChange(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            if (_visibilityHint && (e.BeforeCount > e.AfterCount))
            {
                // Deleting from the placeholder puts it back whole.
                Text = _hint;
            }

            // Comparing with the hint keeps the event fired by restoring the placeholder from
            // counting as typing.
            if (_visibilityHint && e.AfterCount > 0 && Text != _hint)
            {
                _visibilityHint = false;
                this.Selected = true;
                // With hint "hint" and the cursor at the end, typing "a" gives "hinta", Start 4
                // and AfterCount 1, so only "a" is kept.
                string textToInsert = this.Text.Substring(e.Start, e.AfterCount);
                this.Text = textToInsert;
                this.InputType = oldInputType;
                this.SetSelection(this.Text.Length);
            }

            if (!_visibilityHint && this.Text == "")
            {
                // The flag is set first: an empty or missing hint leaves the text empty, and the
                // change it fires must not land here again.
                _visibilityHint = true;
                this.Text = Hint;
                this.InputType = global::Android.Text.InputTypes.ClassText;
                this.Selected = false;
                this.SetSelection(this.Text.Length);
            }
           
        }

    }
}
