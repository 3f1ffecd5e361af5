using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Dialogs
{
    /// <summary>
    /// One page of a tutorial dialog: its title, message, page label and picture.
    /// </summary>
    public class CollectionTutorialPage
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Page { get; set; }

        public int ImageResourceId { get; set; }
    }

    /// <summary>
    /// Shows the tutorial's pages one after another: Next turns the page and on the last page closes the
    /// tutorial (Close), as Close does on any page; Remind later gives RemindLater, and so does cancelling.
    /// </summary>
    public class CollectionTutorialDialogView : CustomDialogView<TutorialDialogResult>
    {
        private readonly IReadOnlyList<CollectionTutorialPage> _pages;
        private int _pageIndex;

        public CollectionTutorialDialogView(IBaseActivity baseActivity, IReadOnlyList<CollectionTutorialPage> pages)
            : base(baseActivity, Resource.Layout.TutorialDialog)
        {
            _pages = pages;
            NativeView.FindViewById<global::Android.Widget.Button>(Resource.Id.NextButton).Click += (sender, e) => Next();
            NativeView.FindViewById<global::Android.Widget.Button>(Resource.Id.CloseButton).Click +=
                (sender, e) => NotifyResult(TutorialDialogResult.Close);
            NativeView.FindViewById<global::Android.Widget.Button>(Resource.Id.RemindLaterButton).Click +=
                (sender, e) => NotifyResult(TutorialDialogResult.RemindLater);
            ShowPage();
        }

        public override void Cancel() => NotifyResult(TutorialDialogResult.RemindLater);

        private void Next()
        {
            if (_pageIndex == _pages.Count - 1)
            {
                NotifyResult(TutorialDialogResult.Close);
                return;
            }

            _pageIndex++;
            ShowPage();
        }

        private void ShowPage()
        {
            var page = _pages[_pageIndex];
            NativeView.FindViewById<TextView>(Resource.Id.Title).Text = page.Title;
            NativeView.FindViewById<TextView>(Resource.Id.Message).Text = page.Message;
            NativeView.FindViewById<TextView>(Resource.Id.Page).Text = page.Page;
            NativeView.FindViewById<ImageView>(Resource.Id.Image).SetImageResource(page.ImageResourceId);
        }
    }
}
