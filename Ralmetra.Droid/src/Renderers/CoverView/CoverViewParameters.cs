/*
 * Immutable bundle of a target width and height, Glide RequestOptions and a placeholder drawable
 * resource id, all set once through the constructor and exposed through getter-only properties.
 */
using Bumptech.Glide.Request;

namespace Ralmetra.Droid.Renderers.CoverView {
    public class CoverViewParameters
    {
        public CoverViewParameters(int width, int height, RequestOptions requestOptions, int placeholderDrawableId)
        {
            Width = width;
            Height = height;
            RequestOptions = requestOptions;
            PlaceholderDrawableId = placeholderDrawableId;
        }
        
        public int Width { get; }
        public int Height { get; }
        public RequestOptions RequestOptions { get; }
        public int PlaceholderDrawableId { get; }
    }
}
