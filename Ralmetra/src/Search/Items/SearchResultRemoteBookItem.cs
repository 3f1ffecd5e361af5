using System;
using Ralmetra.Core.Api3.Common;
using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// A book found in the catalogue.
    /// </summary>
    public class SearchResultRemoteBookItem : BindableBase, ISearchResultRemoteBookItem
    {
        public SearchResultRemoteBookItem(BookItem bookItem)
        {
            BookItem = bookItem ?? throw new ArgumentNullException(nameof(bookItem));
        }

        public BookItem BookItem { get; }
        public long RemoteId => BookItem.Id;
        public string Author => BookItem.Author;
        public string Title => BookItem.Title;
        public string CoverUrl => BookItem.CoverUrl;

        public Microsoft.Maui.Controls.ImageSource CoverImageSource =>
            string.IsNullOrEmpty(CoverUrl) ? null : Microsoft.Maui.Controls.ImageSource.FromUri(new Uri(CoverUrl));

        public bool IsAudio => BookItem.IsAudiobook;
        public bool IsEbook => BookItem.IsEbook;

        /// <summary>
        /// A book without a cover shows the transparent placeholder.
        /// </summary>
        public bool ShowTransparentCover => string.IsNullOrEmpty(CoverUrl);
    }
}
