// Stand-in for Mono.Android's Android.Graphics.Drawables.StateListDrawable: drawables for view states; the current
// one is the first whose state set the drawable's state matches (an empty set matches any).
using System.Collections.Generic;
using System.Linq;

namespace Android.Graphics.Drawables
{
	public class StateListDrawable : DrawableContainer
	{
		readonly List<(int[] States, Drawable Drawable)> _states = new List<(int[], Drawable)>();

		public void AddState(int[] stateSet, Drawable drawable) => _states.Add((stateSet ?? new int[0], drawable));

		public int StateCount => _states.Count;

		/// <summary>The drawable for the current state.</summary>
		public override Drawable Current => _states.FirstOrDefault(entry => entry.States.All(state => State.Contains(state))).Drawable;

		protected override IEnumerable<Drawable> Children => _states.Select(entry => entry.Drawable);
	}
}
