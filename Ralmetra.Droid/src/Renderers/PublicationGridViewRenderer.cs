/*
 * Abstract publication grid renderer that only passes the context on to FastGridViewRenderer.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Renderers {
    public abstract class PublicationGridViewRenderer<TAdapter> : FastGridViewRenderer<TAdapter>
        where TAdapter : RecyclerView.Adapter {
        protected PublicationGridViewRenderer(Context context) : base(context) { }
    }
}
