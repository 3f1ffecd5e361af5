/*
 * Shows a font's display name, drawn in that font, inside a single-line Android TextView that
 * trims long names with an ellipsis and mirrors a FontPreviewLabel. When a new element arrives,
 * the renderer builds the native view and applies the font size, text color and font. After that,
 * each property change reapplies only the matching value. The typeface is loaded from a bundled
 * asset or from a file path, depending on the font kind, and falls back to the container-resolved
 * Roboto typeface when the path is missing, the result is null or loading throws. Typefaces loaded
 * here are owned through _customTypeface and disposed when replaced or when the renderer is
 * disposed.
 */
using System;
using System.ComponentModel;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font;

using Optional;

using Xamarin.Forms.Platform.Android;

using Widget = Android.Widget;

namespace Ralmetra.Droid.Renderers
{
    public class FontPreviewLabelRenderer : NativeRenderer<FontPreviewLabel, Widget.TextView>
    {
        private const float DefaultFontSize = 14f;
        /// <summary>
        /// Embedded font paths must start with this URI prefix, which is stripped to get the
        /// asset-relative path passed to CreateFromAsset.
        /// </summary>
        private const string BundlePrefix = "file:///android_asset/";
        
        /// <summary>
        /// Resolved from the IoC container on first use, which happens only when the Roboto
        /// fallback is applied.
        /// </summary>
        private readonly Lazy<IDroidTypefaceManager> _typefaceManagerLazy = new Lazy<IDroidTypefaceManager>(() => IoCContainer.Instance.Resolve<IDroidTypefaceManager>());
        
        /// <summary>
        /// Holds the typeface this renderer created and must dispose. It is None while the view
        /// shows Roboto or before any font was loaded.
        /// </summary>
        private Option<Typeface> _customTypeface;
        /// <summary>
        /// Makes repeated Dispose calls no-ops after the first full cleanup.
        /// </summary>
        private bool _isDisposed;
        
        public FontPreviewLabelRenderer(Context context) : base(context) {}
        

        protected override void OnElementChanged(ElementChangedEventArgs<FontPreviewLabel> e)
        {
            base.OnElementChanged(e);
            
            if (!e.HasNewElement())
            {
                return;
            }
            
            // A fresh TextView is built and installed for each new element. The three updates run
            // inside Controls.MatchSome, so they are skipped when it holds no element and
            // native-view pair.
            var textView = CreateNativeControl();
            SetNativeControl(textView);
            
            Controls.MatchSome(controls =>
            {
                UpdateFontSize(controls);
                UpdateTextColor(controls);
                UpdateViewerFont(controls);
            });
        }

        protected override Widget.TextView CreateNativeControl()
        {
            // The view is right-aligned and vertically centred, with one line and a trailing
            // ellipsis, so a long font name is cut at its end.
            var textView = new Widget.TextView(Context)
            {
                Ellipsize = TextUtils.TruncateAt.End,
                Gravity = GravityFlags.CenterVertical | GravityFlags.Right
            };

            textView.SetMaxLines(1);
            textView.SetSingleLine(true);
            
            return textView;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            
            // Only these three property names are mirrored; any other change falls through the
            // switch and leaves the view as it is.
            Controls.MatchSome(controls =>
            {
                switch (e.PropertyName)
                {
                    case nameof(FontPreviewLabel.FontSize):
                        UpdateFontSize(controls);
                        break;
                    
                    case nameof(FontPreviewLabel.TextColor):
                        UpdateTextColor(controls);
                        break;
                    
                    case nameof(FontPreviewLabel.ViewerFont):
                        UpdateViewerFont(controls);
                        break;
                }
            });
        }

        private static void UpdateFontSize((FontPreviewLabel Control, Widget.TextView NativeControl) controls)
        {
            var (control, nativeControl) = controls;
            
            var fontSize = (float)control.FontSize;
            // Non-positive sizes fall back to the default after narrowing to float: FontSize 0 or
            // -2 gives 14 sp, while 18 gives 18 sp.
            if (fontSize <= 0)
            {
                fontSize = DefaultFontSize;
            }
            nativeControl.SetTextSize(ComplexUnitType.Sp, fontSize);
        }

        private void UpdateViewerFont((FontPreviewLabel Control, Widget.TextView NativeControl) controls)
        {
            var (control, nativeControl) = controls;
            // SomeNotNull turns a null ViewerFont into None, which empties the text and applies
            // Roboto.
            var viewerFont = control.ViewerFont.SomeNotNull();
            
            UpdateText(nativeControl, viewerFont);
            UpdateTypeface(nativeControl, viewerFont);
        }

        private static void UpdateText(Widget.TextView textView, Option<ViewerFont> viewerFont)
        {
            viewerFont.Match(
                font => textView.Text = font.DisplayName,
                () => textView.Text = string.Empty
            );
        }

        private void UpdateTypeface(Widget.TextView textView, Option<ViewerFont> viewerFont)
        {
            // The Default kind and a missing font both use Roboto. An unrecognised kind throws
            // ArgumentOutOfRangeException, which propagates out of the property update.
            viewerFont.Match(
                font =>
                {
                    switch (font.Kind)
                    {
                        case ViewerFontKind.Default:
                            SetDefaultTypeface(textView);
                            break;
                        
                        case ViewerFontKind.Embedded:
                            SetEmbeddedTypeface(textView, font.RegularPath);
                            break;
                        
                        case ViewerFontKind.External:
                            SetExternalTypeface(textView, font.RegularPath);
                            break;
                        
                        default:
                            throw new ArgumentOutOfRangeException($"{nameof(ViewerFontKind)} kind not supported");
                    }
                },
                () => SetDefaultTypeface(textView)
            );
        }

        private void SetEmbeddedTypeface(Widget.TextView textView, Option<string> fontPath) 
            => fontPath.Filter(path => path.StartsWith(BundlePrefix))
                        .Match(path =>
                        {
                            try
                            {
                                Typeface.CreateFromAsset(Context.Assets, path.Substring(BundlePrefix.Length))
                                        .SomeNotNull()
                                        .Match(
                                            typeface => SetCustomTypeface(textView, typeface),
                                            () => SetDefaultTypeface(textView));
                            }
                            catch (Exception e)
                            {
                                this.LogReport(e, $"{nameof(SetEmbeddedTypeface)} exception");
                                SetDefaultTypeface(textView);
                            }
                        },
                        () =>  SetDefaultTypeface(textView));

        /// <summary>
        /// Loads the font from a file-system path as given, with the same Roboto fallback for no
        /// path, a null typeface or an exception; failures here are only logged at debug level.
        /// </summary>
        private void SetExternalTypeface(Widget.TextView textView, Option<string> fontPath) 
            => fontPath.Match(
                path =>
                {
                    try
                    {
                        Typeface.CreateFromFile(path)
                                .SomeNotNull()
                                .Match(
                                    typeface => SetCustomTypeface(textView, typeface),
                                    () => SetDefaultTypeface(textView));
                    }
                    catch (Exception e)
                    {
                        this.LogDebug($"{nameof(SetExternalTypeface)} exception: {e}");
                        SetDefaultTypeface(textView);
                    }
                },
                () => SetDefaultTypeface(textView)
            );
        
        /// <summary>
        /// Roboto belongs to the typeface manager, so it is never stored in _customTypeface; only a
        /// previously owned custom typeface is disposed.
        /// </summary>
        private void SetDefaultTypeface(Widget.TextView textView)
        {
            textView.SetTypeface(_typefaceManagerLazy.Value.Roboto, TypefaceStyle.Normal);
            ClearCustomTypeface();
        }
        
        /// <summary>
        /// The new typeface is set on the view before the old one is disposed, so the view never
        /// points at a disposed typeface; the new one then becomes the owned instance.
        /// </summary>
        private void SetCustomTypeface(Widget.TextView textView, Typeface typeface)
        {
            textView.SetTypeface(typeface, TypefaceStyle.Normal);
            ClearCustomTypeface();

            _customTypeface = typeface.Some();
        }
        
        /// <summary>
        /// Resets to None after disposing, so a later call cannot dispose the same typeface twice.
        /// </summary>
        private void ClearCustomTypeface()
        {
            _customTypeface.MatchSome(typeface => typeface.Dispose());
            _customTypeface = Option.None<Typeface>();
        }
        
        private static void UpdateTextColor((FontPreviewLabel Control, Widget.TextView NativeControl) controls)
        {
            var (control, nativeControl) = controls;
            
            var color = control.TextColor.ToAndroid();
            nativeControl.SetTextColor(color);
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first; the typeface cleanup below runs once, and only for
            // explicit disposal.
            base.Dispose(disposing);
            
            if (!disposing || _isDisposed)
            {
                return;
            }

            // Detaches the typeface from the TextView before disposing it, and skips the view when
            // its Java handle is already IntPtr.Zero.
            NativeControl.Filter(control => control.Handle != IntPtr.Zero)
                         .MatchSome(control =>
                         {
                             control.SetTypeface(null, 0);
                         });
            ClearCustomTypeface();
            
            _isDisposed = true;
        }
    }
}
