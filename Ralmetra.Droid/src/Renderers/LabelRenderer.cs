/*
 * Label renderer that sets the native text size, in Dip units, from the label's font. It
 * recomputes the size when the element changes or when one of four text-related properties
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabel = Microsoft.Maui.Controls.Label;
using XLabelRenderer = Xamarin.Forms.Platform.Android.LabelRenderer;

namespace Ralmetra.Droid.Renderers
{
    public class LabelRenderer : XLabelRenderer
    {        
        /// <summary>
        /// Changes to any other property leave the text size as it is.
        /// </summary>
        private static readonly List<string> PropertyNameTriggers = new List<string>
        {
            XLabel.FontSizeProperty.PropertyName,
            XLabel.FormattedTextProperty.PropertyName,
            XLabel.TextProperty.PropertyName,
            XLabel.TextColorProperty.PropertyName
        };
        
        public LabelRenderer(Context context) : base(context) { }
        
        protected override void OnElementChanged(ElementChangedEventArgs<XLabel> e)
        {
            base.OnElementChanged(e);
            // Called after the base handling so the native control reflects the new element first.
            UpdateTextSize();
        }
        
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (PropertyNameTriggers.Contains(e.PropertyName)) { UpdateTextSize(); }
        }

        private void UpdateTextSize()
        {
            // Either one can be null before the renderer is set up or after its element is
            // removed, and then nothing changes.
            if (Control == null || Element == null) { return; }
            
            float textSize = ((Microsoft.Maui.ITextStyle)Element).Font.ToScaledPixel();
            
            Control.SetTextSize(ComplexUnitType.Dip, textSize);
        }
    }
}
