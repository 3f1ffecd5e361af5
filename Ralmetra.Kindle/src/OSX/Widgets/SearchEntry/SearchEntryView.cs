/*
 * Native search field styled with placeholder text, grey text, a white background and a rounded
 * translucent border, so it can be embedded in Xwt layouts.
 */
using AppKit;
using Foundation;
using Ralmetra.Kindle.Resources;
using Xwt.Mac;

namespace Ralmetra.Kindle.OSX.Widgets.SearchEntry
{
    public sealed class SearchEntryView : NSSearchField, IViewObject
    {
        public SearchEntryView()        
        {
            PlaceholderString = TextResources.Search;

            TextColor = Ralmetra.Kindle.Common.Resources.GreyColor.ToNSColor();
            BackgroundColor = NSColor.White;
            FocusRingType = NSFocusRingType.None;

            // A backing layer must be enabled before Layer is used for the border and corner
            // styling below.
            WantsLayer = true;
            Layer.BorderColor = Ralmetra.Kindle.Common.Resources.Black20Transparent.ToCGColor();
            Layer.BorderWidth = BorderWidth;
            Layer.CornerRadius = CornerRadius;
        }

        /// <summary>
        /// The field serves as its own view for Xwt.
        /// </summary>
        public NSView View => this;
        public ViewBackend Backend { get; set; }
        
        private const int BorderWidth = 1;
        private const int CornerRadius = 4;
    }
}
