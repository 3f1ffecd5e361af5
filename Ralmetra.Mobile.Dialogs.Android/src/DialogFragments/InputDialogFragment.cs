using System;
using System.Text;
using Android.App;
using Android.Text;
using Android.Widget;
using Java.Lang;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// Asks for a line of text: a title, a text, a field with a hint and a first value, and two
    /// buttons; the characters the validator refuses are not taken. The result is the button
    /// pressed with the field's text.
    /// </summary>
    public class InputDialogFragment : ResultDialogFragment<InputDialogResult>
    {
        private string _title;
        private string _content;
        private string _inputHint;
        private string _prefillInput;
        private string _positiveText;
        private string _negativeText;
        private Func<char, ValidatorResult> _inputValidator;
        private EditText _input;

        public static InputDialogFragment NewInstance(string title, string content, string inputHint, string prefillInput,
            string positiveText, string negativeText, Func<char, ValidatorResult> inputValidator) =>
            new InputDialogFragment
            {
                _title = title,
                _content = content,
                _inputHint = inputHint,
                _prefillInput = prefillInput,
                _positiveText = positiveText,
                _negativeText = negativeText,
                _inputValidator = inputValidator
            };

        protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
        {
            _input = new EditText(DialogContext) { Hint = _inputHint };
            if (_inputValidator != null)
            {
                _input.SetFilters(new IInputFilter[] { new InputEditTextFilter(() => Activity, _inputValidator) });
            }

            _input.Text = _prefillInput ?? string.Empty;
            return Buttons(builder.SetTitle(_title).SetMessage(_content).SetView(_input), _positiveText, _negativeText);
        }

        public override void OnClick(global::Android.Content.IDialogInterface dialog, int which) =>
            SetResult(new InputDialogResult(ButtonResult(which), _input?.Text));

        /// <summary>
        /// Leaves out of what is typed the characters the validator refuses, and shows the
        /// validator's message for the first of them on the activity.
        /// </summary>
        public class InputEditTextFilter : Java.Lang.Object, IInputFilter
        {
            private readonly Func<Activity> _activity;
            private readonly Func<char, ValidatorResult> _validator;

            public InputEditTextFilter(Func<Activity> activity, Func<char, ValidatorResult> validator)
            {
                _activity = activity;
                _validator = validator;
            }

            public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                string typed = source.ToString().Substring(start, end - start);
                var kept = new StringBuilder();
                ValidatorResult refused = null;
                foreach (char c in typed)
                {
                    var result = _validator(c);
                    if (result.IsValid)
                    {
                        kept.Append(c);
                    }
                    else
                    {
                        refused ??= result;
                    }
                }

                if (refused == null)
                {
                    return null;
                }

                var activity = _activity();
                if (activity != null)
                {
                    Toast.MakeText(activity, refused.Error, ToastLength.Short).Show();
                }

                return new Java.Lang.String(kept.ToString());
            }
        }
    }
}
