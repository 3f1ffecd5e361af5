/*
 * Backs the search-entry widget with a native search field and publishes its text as an observable
 * stream.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.OSX.Extensions;
using Xwt.Mac;

namespace Ralmetra.Kindle.OSX.Widgets.SearchEntry
{
    public class SearchEntryBackend : ViewBackend, ISearchEntryBackend
    {
        /// <summary>
        /// Wires the delegate's change callback before the view is handed to Xwt through
        /// ViewObject, so every edit reaches the stream.
        /// </summary>
        public override void Initialize()
        {
            _searchEntryView = new SearchEntryView
            {
                Delegate = new SearchEntryDelegate(OnTextChanged)
            };
            _searchEntryView.SetFont(Ralmetra.Kindle.Common.Resources.FontArial14);
            ViewObject = _searchEntryView;
        }

        /// <summary>
        /// Each change pushes the field's full current string; AsObservable hides the subject, so
        /// callers can only subscribe and cannot push values.
        /// </summary>
        public IObservable<string> TextChangedStream => _textChangedStream.AsObservable();

        private void OnTextChanged()
        {
            _textChangedStream.OnNext(_searchEntryView.StringValue);
        }

        private SearchEntryView _searchEntryView;
        private readonly Subject<string> _textChangedStream = new Subject<string>();
    }
}
