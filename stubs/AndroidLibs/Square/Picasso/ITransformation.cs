// Stand-in for Square.Picasso's ITransformation: changes a loaded bitmap before it is shown; Key names it.
using Android.Graphics;

namespace Square.Picasso
{
	public interface ITransformation
	{
		string Key { get; }

		Bitmap Transform(Bitmap source);
	}
}
