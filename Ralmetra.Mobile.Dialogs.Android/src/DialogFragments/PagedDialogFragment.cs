using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// Pages (views) shown one after another in one dialog, with a button that turns to the next
    /// page; pressed on the last page it closes the dialog with a positive result.
    /// </summary>
    public class PagedDialogFragment : ResultDialogFragment<DialogResult>
    {
        private List<View> _pages;
        private string _nextPageText;
        private int _current;

        public static PagedDialogFragment NewInstance(IEnumerable<IDialogView> dialogPages, string nextPageText) =>
            new PagedDialogFragment { _pages = dialogPages.Select(page => page.View as View).ToList(), _nextPageText = nextPageText };

        protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
        {
            var layout = new LinearLayout(DialogContext) { Orientation = Orientation.Vertical };
            foreach (var page in _pages)
            {
                page.Visibility = page == _pages[_current] ? ViewStates.Visible : ViewStates.Gone;
                layout.AddView(page);
            }

            var next = new Button(DialogContext) { Text = _nextPageText };
            next.Click += (sender, args) => NextPage();
            layout.AddView(next);
            return builder.SetView(layout);
        }

        private void NextPage()
        {
            if (_current + 1 < _pages.Count)
            {
                _pages[_current].Visibility = ViewStates.Gone;
                _pages[++_current].Visibility = ViewStates.Visible;
                return;
            }

            SetResult(DialogResult.Positive);
            Dismiss();
        }

        public override void OnClick(global::Android.Content.IDialogInterface dialog, int which) => SetResult(ButtonResult(which));
    }
}
