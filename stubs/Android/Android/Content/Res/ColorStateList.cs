// Stand-in for Mono.Android's Android.Content.Res.ColorStateList: colors by view state (here one
// default color, or state sets with their colors).
namespace Android.Content.Res
{
	public partial class ColorStateList : Java.Lang.Object
	{
		readonly int[][] _states;
		readonly int[] _colors;

		public ColorStateList(int[][] states, int[] colors)
		{
			_states = states;
			_colors = colors;
		}


		public int DefaultColor => _colors.Length > 0 ? _colors[_colors.Length - 1] : 0;

		public bool IsStateful => _states.Length > 1;

		public int GetColorForState(int[] stateSet, int defaultColor)
		{
			for (var i = 0; i < _states.Length; i++)
			{
				if (System.Array.TrueForAll(_states[i], state => state < 0 ? System.Array.IndexOf(stateSet ?? new int[0], -state) < 0 : System.Array.IndexOf(stateSet ?? new int[0], state) >= 0))
				{
					return _colors[i];
				}
			}

			return defaultColor;
		}
	}
}
