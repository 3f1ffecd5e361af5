// Stand-in for Mono.Android's Android.Graphics.Drawables.LayerDrawable: a stack of drawables with
// per-layer ids and insets.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class LayerDrawable : Drawable
	{
		readonly Layer[] _layers;

		public LayerDrawable(Drawable[] layers)
		{
			_layers = new Layer[layers.Length];
			for (var i = 0; i < layers.Length; i++)
				_layers[i] = new Layer { Drawable = layers[i], Id = -1 };
		}

		public int NumberOfLayers => _layers.Length;

		public Drawable GetDrawable(int index) => _layers[index].Drawable;

		public void SetId(int index, int id) => _layers[index].Id = id;
		public int GetId(int index) => _layers[index].Id;

		public Drawable FindDrawableByLayerId(int id)
		{
			for (var i = _layers.Length - 1; i >= 0; i--)
				if (_layers[i].Id == id)
					return _layers[i].Drawable;
			return null;
		}

		public bool SetDrawableByLayerId(int id, Drawable drawable)
		{
			for (var i = _layers.Length - 1; i >= 0; i--)
				if (_layers[i].Id == id)
				{
					_layers[i].Drawable = drawable;
					return true;
				}
			return false;
		}

		public void SetLayerInset(int index, int l, int t, int r, int b) => _layers[index].Insets = new Rect(l, t, r, b);

		public Rect GetLayerInsets(int index) => _layers[index].Insets;

		protected override void OnBoundsChange(Rect bounds)
		{
			foreach (var layer in _layers)
				layer.Drawable?.SetBounds(bounds.Left + layer.Insets.Left, bounds.Top + layer.Insets.Top,
					bounds.Right - layer.Insets.Right, bounds.Bottom - layer.Insets.Bottom);
		}

		public override void Draw(Canvas canvas)
		{
			foreach (var layer in _layers)
				layer.Drawable?.Draw(canvas);
		}

		public override void SetAlpha(int alpha)
		{
			Alpha = alpha;
			foreach (var layer in _layers)
				layer.Drawable?.SetAlpha(alpha);
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			KeepColorFilter(colorFilter);
			foreach (var layer in _layers)
				layer.Drawable?.SetColorFilter(colorFilter);
		}

		public override int Opacity => (int)Format.Translucent;

		sealed class Layer
		{
			public Drawable Drawable;
			public int Id;
			public Rect Insets = new Rect();
		}
	}
}
