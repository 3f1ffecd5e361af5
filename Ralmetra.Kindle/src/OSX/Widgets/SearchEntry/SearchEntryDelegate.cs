/*
 * Adapts native search-field change notifications into a plain callback supplied by the backend.
 */
using System;
using AppKit;
using Foundation;

namespace Ralmetra.Kindle.OSX.Widgets.SearchEntry
{
    internal class SearchEntryDelegate : NSSearchFieldDelegate
    {
        public SearchEntryDelegate(Action onTextChanged)
        {
            _onTextChanged = onTextChanged ?? throw new ArgumentNullException(nameof(onTextChanged));
        }

        /// <summary>
        /// The notification contents are ignored; the callback reads the field's text itself.
        /// </summary>
        public override void Changed(NSNotification notification)
        {
            _onTextChanged();
        }

        private readonly Action _onTextChanged;
    }
}
