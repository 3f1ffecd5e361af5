/*
 * Builds a native donut progress widget from a Forms element and keeps the two in step.
 * OnElementChanged creates the widget once and registers it as the renderer's Control. After that,
 * OnElementPropertyChanged copies only the property that changed onto that Control. Dispose sets a
 * flag, and the change handler checks it before anything else.
 */
using System.ComponentModel;
using Android.Content;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using NativeDonutProgress = Com.Github.Lzyzsd.Circleprogress.DonutProgress;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Bridges the Forms DonutProgress element to the native CircleProgress widget, converting dp
    /// sizes to pixels and Forms colors to Android ints.
    /// </summary>
    public class DonutProgressRenderer : ViewRenderer<DonutProgress, NativeDonutProgress>
    {
        /// <summary>
        /// Starts false, becomes true only in Dispose, and is read only by
        /// OnElementPropertyChanged.
        /// </summary>
        private bool _isDisposed;
        
        public DonutProgressRenderer(Context context) : base(context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<DonutProgress> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is losing its element, so there is nothing to
            // build.
            if (e.NewElement == null)
            {
                return;
            }

            // The native control is built only once; a reused renderer keeps its existing control.
            if (Control != null)
            {
                return;
            }

            var xfElement = e.NewElement;
            // The casts narrow the element's values to the types the native properties take, and
            // every visual property is set before the widget is registered.
            var control = new NativeDonutProgress(Context) {
                StartingDegree = (int)xfElement.StartingDegree,
                Progress = (float)xfElement.Progress,
                Text = xfElement.Text,
                
                UnfinishedStrokeWidth = (float)Context.DpToPixels(xfElement.UnfinishedStrokeWidth),
                
                FinishedStrokeWidth = (float)Context.DpToPixels(xfElement.FinishedStrokeWidth),
                
                UnfinishedStrokeColor = (int)xfElement.UnfinishedStrokeColor.ToAndroid(),
                
                FinishedStrokeColor = (int)xfElement.FinishedStrokeColor.ToAndroid(),
                
                // The text color in the circle.
                TextColor = (int)xfElement.TextColor.ToAndroid(),
                
                // The text size in the circle.
                TextSize = (float)Context.DpToPixels(xfElement.TextSize),
                
                // The total number of progress in the circle.
                Max = (int)xfElement.MaxProgress
            };

            // After this call, Control refers to this widget, and OnElementPropertyChanged writes
            // through Control without a null check.
            SetNativeControl(control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs even after disposal; only the renderer's own updates below are
            // skipped.
            base.OnElementPropertyChanged(sender, e);

            // Property changes arriving after disposal are ignored so the released native control
            // is not touched.
            if (_isDisposed)
            {
                return;
            }
            
            var xfElement = Element;
            // The name is compared against each bindable property's name, and at most one branch
            // runs; any other property name leaves the native widget unchanged.
            var name = e.PropertyName;
            
            if (name == DonutProgress.ProgressProperty.PropertyName)
            {
                // Progress is not clamped here, so how values above Max are drawn depends on the
                // native widget.
                Control.Progress = (float)xfElement.Progress;
            }
            else if (name == DonutProgress.UnfinishedStrokeWidthProperty.PropertyName)
            {
                // Stroke widths are converted on every change, so the pixel width follows the
                // current display density.
                Control.UnfinishedStrokeWidth = (float)Context.DpToPixels(xfElement.UnfinishedStrokeWidth);
            }
            else if (name == DonutProgress.FinishedStrokeWidthProperty.PropertyName)
            {
                Control.FinishedStrokeWidth = (float)Context.DpToPixels(xfElement.FinishedStrokeWidth);
            }
            else if (name == DonutProgress.UnfinishedStrokeColorProperty.PropertyName)
            {
                Control.UnfinishedStrokeColor = (int)xfElement.UnfinishedStrokeColor.ToAndroid();
            }
            else if (name == DonutProgress.FinishedStrokeColorProperty.PropertyName)
            {
                Control.FinishedStrokeColor = (int)xfElement.FinishedStrokeColor.ToAndroid();
            }
            else if (name == DonutProgress.TextProperty.PropertyName)
            {
                Control.Text = xfElement.Text;
            }
            else if (name == DonutProgress.TextColorProperty.PropertyName)
            {
                Control.TextColor = (int)xfElement.TextColor.ToAndroid();
            }
            else if (name == DonutProgress.TextSizeProperty.PropertyName)
            {
                Control.TextSize = (float)Context.DpToPixels(xfElement.TextSize);
            }
            else if (name == DonutProgress.MaxProgressProperty.PropertyName)
            {
                // Max only changes the scale; the stored Progress value is not rescaled, so the
                // filled share can change.
                Control.Max = (int)xfElement.MaxProgress;
            }
            else if (name == DonutProgress.StartingDegreeProperty.PropertyName)
            {
                Control.StartingDegree = (int)xfElement.StartingDegree;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            // Set before base disposal so change events raised during teardown are already
            // ignored.
            _isDisposed = true;
            // The flag stays set afterwards, so any later property change returns early.
            base.Dispose(disposing);
        }
    }
}
