/*
 * Reacts to broadcast intents about book downloads for a catalogue grid fragment. It tells the
 * user through a toast or a dialog whether a sample or a full book finished downloading, and
 * refreshes the fragment's list on success. It acts only on intents whose title matches a book in
 * the fragment's view model, and only for the book_download_finished action.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Ralmetra.Adapters;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model.Catalogue;
using System;
using System.Linq;

namespace Ralmetra.Fragments
{
    public class BookStatusReceiver : FragmentBroadcastReceiver<CatalogueGridFragment>
    {
        public BookStatusReceiver(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BookStatusReceiver(CatalogueGridFragment fragment) 
            : base(fragment)
        {
        }

        public override void OnReceive(Context context, Intent intent)
        {
            long bookId = intent.GetLongExtra("id", -1);
            var percent = intent.GetIntExtra("progress", 0);
            var sampe = intent.GetBooleanExtra("is_sample", false);
            var title = intent.GetStringExtra("title");

            // Matching is by title, not by the id extra; with an empty book list All is true, so
            // every broadcast is dropped.
            if (Fragment.ViewModel.BookList.All(x => x.Description.Title != title))
            {
                return;
            }

            switch (intent.Action)
            {

                case "book_download_finished":
                    var succeed = intent.GetBooleanExtra("succeed", false);
                    var error = intent.GetStringExtra("error");
                    // Sample results run inside TryExecute on the fragment it passes in, while
                    // full-book results use the Fragment property directly.
                    if (sampe)
                    {
                        TryExecute((fragment) =>
                        {
                            if (succeed)
                            {
                                // The localized format string takes the title as its single
                                // argument, and the list is refreshed so the grid shows the newly
                                // downloaded sample.
                                var msg = String.Format(StringResources.SampleDownloadedWithName, title);
                                DialogService.ShowToast(msg, 2000);
                                fragment.RefreshList();
                            }
                            else
                            {
                                var msg = string.Format(StringResources.ErrorDuringDownloadingSampleContentWithName, title);
                                DialogService.ShowToast(msg, 2000);
                            }
                        });
                    }
                    else
                    {
                        if (succeed)
                        {
                            var msg = String.Format(StringResources.BookDownloadedWithName, title);
                            DialogService.ShowToast(msg, 2000);
                            Fragment.RefreshList();
                        }
                        else
                        {
                            // A non-empty error text from the sender is shown unchanged in a
                            // dialog with an Ok button; otherwise a generic toast naming the title
                            // is shown.
                            if (!string.IsNullOrEmpty(error))
                            {
                                DialogService.ShowMessageDialog(error, StringResources.Ok).Subscribe();
                            }
                            else
                            {
                                var msg = string.Format(StringResources.ErrorDuringDownloadingBookContentWithName, title);
                                DialogService.ShowToast(msg, 2000);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

        }
    }
}
