// Stand-in for Mono.Android's Android.Content.Res.ColorStateList (for the
// widgets' tint and text colours): colours per view state, with a default.
using System.Collections.Generic;
using Android.Graphics;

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
			DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0;
			for (var i = 0; i < states.Length; i++)
				if (states[i].Length == 0)
				{
					DefaultColor = colors[i];
					break;
				}
		}

		public int DefaultColor { get; }

		public bool IsStateful => _states.Length > 1;

		/// <summary>The colour of the first state spec the view's state matches (a negative id
		/// means "not in that state"), else the default.</summary>
		public int GetColorForState(int[] stateSet, Color defaultColor)
		{
			var set = new HashSet<int>(stateSet ?? new int[0]);
			for (var i = 0; i < _states.Length; i++)
			{
				var matches = true;
				foreach (var state in _states[i])
					if (state > 0 ? !set.Contains(state) : set.Contains(-state))
					{
						matches = false;
						break;
					}
				if (matches)
					return _colors[i];
			}
			return defaultColor;
		}

		public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
	}
}
