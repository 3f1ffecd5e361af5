/*
 * Shows quotes in the shared bookmark rows, using each quote's text as the row content and a fixed
 * drawable id as icon.
 */
using Android.App;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Helpers.Adapters
{
    public class QuoteAdapter : BaseBookmarkAdapter<IQuote>
    {
        public QuoteAdapter(Activity context, bool showBookTitle) : base(context, showBookTitle, 2130837828)
        {
        }

        protected override void UpdateControls(ViewHolder holder, IQuote item)
        {
            holder.Content.Text = item.Text;
        }
    }
}
