/*
 * Base for player settings sub-menu fragments. Subclasses must supply UpdateAppTheme and add
 * view-bound subscriptions to UiSubscriptions, which is cleared when the view is destroyed. While
 * the parent fragment is being removed, a 200 ms fade-out replaces the normal transition
 * animation.
 */
using System.Reactive.Disposables;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace Ralmetra.Droid.Player.Settings
{
	public abstract class BaseSubMenuFragment : Fragment
	{
		public abstract void UpdateAppTheme();

		public override void OnDestroyView()
		{
			// Clear disposes the subscriptions but leaves the set usable for the next created
			// view.
			UiSubscriptions.Clear();
			base.OnDestroyView();
		}

		protected CompositeDisposable UiSubscriptions { get; } = new CompositeDisposable();

		private const int AnimationDuration = 200;
        public override global::Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
			Fragment parent = ParentFragment;

			if (parent == null || parent.IsRemoving == false)
			    return base.OnCreateAnimation(transit, enter, nextAnim);
			
			return new global::Android.Views.Animations.AlphaAnimation(1.0f, 0.0f)
            {
                Duration = AnimationDuration,
            };
        }
	}
}
