/*
 * Hosts a SearchEntry as the Xwt widget and republishes each text it reports on TextChangedStream.
 * The entry's callback pushes into a subject created together with the backend. Subscribers see
 * only texts pushed after they subscribe.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Windows.Extensions;
using Xwt.WPFBackend;
using Color = System.Windows.Media.Color;


namespace Ralmetra.Kindle.Windows.Widgets.SearchEntry
{
    public class SearchEntryBackend : WidgetBackend, ISearchEntryBackend
    {
        private readonly Subject<string> _textChangedStream = new Subject<string>();
        
        public SearchEntryBackend()
        {
            var entry = new SearchEntry(OnTextChanged);

            Widget = entry;
        }

        /// <summary>
        /// AsObservable hides the subject, so subscribers can read the texts but cannot push their
        /// own.
        /// </summary>
        public IObservable<string> TextChangedStream => _textChangedStream.AsObservable();

        private SearchEntry NativeControl
        {
            get => (SearchEntry) Widget;
            set => Widget = value;
        }
        
        private void OnTextChanged(string text)
        {
            _textChangedStream.OnNext(text);
        }
    }
}
