// Stand-in for Xwt.XamMac's view backend, font backend and colour conversions (Xwt's macOS
// backend): a custom widget's AppKit view is shown in the terminal through its controls: a search
// field takes typed text (each edit reaches its delegate), a collection view lists its items with
// their texts, and picking an item sends it a mouse-up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AppKit;
using CoreGraphics;
using Foundation;
using Xwt.Backends;
using Xwt.Drawing;

namespace Xwt.Mac
{
    public interface IViewObject
    {
        NSView View { get; }
        ViewBackend Backend { get; set; }
    }

    public class ViewBackend : IWidgetBackend, ITerminalItems, IDisposable
    {
        private IViewObject _viewObject;

        public IViewObject ViewObject
        {
            get => _viewObject;
            set
            {
                _viewObject = value;
                if (value != null)
                    value.Backend = this;
            }
        }

        public virtual void Initialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        IEnumerable<(string Text, Action<string> Act)> ITerminalItems.TerminalItems =>
            ViewObject?.View == null ? Enumerable.Empty<(string, Action<string>)>() : Items(ViewObject.View);

        private static IEnumerable<(string Text, Action<string> Act)> Items(NSView view)
        {
            if (view.Hidden)
                yield break;
            switch (view)
            {
                case NSSearchField search:
                    yield return ($"{search.PlaceholderString}: \"{search.StringValue}\"", text =>
                    {
                        search.StringValue = text ?? string.Empty;
                        search.Delegate?.Changed(new NSNotification());
                    });
                    yield break;
                case NSScrollView scroll when scroll.DocumentView != null:
                    foreach (var item in Items(scroll.DocumentView))
                        yield return item;
                    yield break;
                case NSCollectionView collection when collection.DataSource != null:
                    foreach (var item in ShownItems.GetValue(collection.DataSource, source => MakeItems(collection, source)))
                    {
                        var texts = Texts(item.View).Where(x => x.Length > 0);
                        yield return ($"<{string.Join(" | ", texts)}>", _ => item.MouseUp(new NSEvent()));
                    }
                    yield break;
            }

            foreach (var child in view.Subviews)
                foreach (var item in Items(child))
                    yield return item;
        }

        /// <summary>The items a data source made, once per data source, as a screen that shows them all.</summary>
        private static readonly ConditionalWeakTable<NSCollectionViewDataSource, NSCollectionViewItem[]> ShownItems =
            new ConditionalWeakTable<NSCollectionViewDataSource, NSCollectionViewItem[]>();

        private static NSCollectionViewItem[] MakeItems(NSCollectionView collection, NSCollectionViewDataSource source)
        {
            var items = Enumerable.Range(0, (int)source.GetNumberofItems(collection, 0))
                .Select(i => source.GetItem(collection, NSIndexPath.FromItemSection(i, 0)))
                .Where(item => item != null)
                .ToArray();
            foreach (var item in items)
                item.ViewDidAppear();
            return items;
        }

        private static IEnumerable<string> Texts(NSView view)
        {
            if (view.Hidden)
                yield break;
            if (view is NSTextField field)
                yield return field.StringValue.Trim();
            if (view is NSImageView image && image.Image != null && view.Subviews.Length == 0 && image.ImageAlignment == NSImageAlignment.Center)
                yield return "[x]";
            foreach (var text in view.Subviews.SelectMany(Texts))
                yield return text;
        }
    }

    public class FontData
    {
        public FontData(NSFont font) => Font = font;
        public NSFont Font { get; }
    }

    public class MacFontBackendHandler
    {
        public object Create(string fontName, double size, FontStyle style, FontWeight weight, FontStretch stretch) =>
            new FontData(NSFont.FromFontName(fontName, size));
    }

    public static class Util
    {
        public static NSColor ToNSColor(this Color color) => NSColor.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);

        public static CGColor ToCGColor(this Color color) => new CGColor(color.Red, color.Green, color.Blue, color.Alpha);
    }
}
