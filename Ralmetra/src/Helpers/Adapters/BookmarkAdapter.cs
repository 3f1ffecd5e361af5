/*
 * Shows bookmarks in the shared bookmark rows with the bookmark icon and each bookmark's name as
 * text, and can load them straight from the user item search for one document version.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Helpers.Adapters
{
    public class BookmarkAdapter : BaseBookmarkAdapter<IBookmark>
    {
        public BookmarkAdapter(Activity context, bool showBookTitle) : base(context, showBookTitle, Resource.Drawable.icon_bookmark)
        {
        }

        protected override void UpdateControls(ViewHolder holder, IBookmark item)
        {
            holder.Content.Text = item.Name;
        }

        /// <summary>
        /// Replaces the list with every bookmark the user item search returns for versionInfo,
        /// oldest first by creation date, each cast to IBookmark. It then raises the same two
        /// notifications as the base SetItems.
        /// </summary>
        public void SetItems(VersionInfo versionInfo)
        {
            _items.Clear();

            var bookmarks = (from b in UserItemSearch.search(new UserItemSearchArgument
                                                                                        {
                                                                                            VersionFilter = versionInfo,
                                                                                            Sort = UserItemSortOrder.DATE_CREATED_ASC,
                                                                                            Type = UserItemType.BOOKMARK
                                                                                        })
                             select (IBookmark)b).ToArray();

            var list = new List<BookmarkItem<IBookmark>>();

            foreach (var item in bookmarks)
            {
                list.Add(new BookmarkItem<IBookmark>
                {
                    Item = item
                });
            }

            _items.AddRange(list);

            NotifyDataSetChanged();
            NotifyItemsCountChanged(_items.Count);
        }
    }
}
