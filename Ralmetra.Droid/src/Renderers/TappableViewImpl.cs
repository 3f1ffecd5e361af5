/*
 * Gives an Android view tap styling: it marks the view clickable and sets its background to a
 * ripple drawable, or to none when the ripple is disabled. Each property setter stores its flag
 * and reapplies the background at once.
 */
using Android.Views;

namespace Ralmetra.Droid.Renderers
{
	 internal class TappableViewImpl
	 {
		  private readonly View _view;
		  private bool _borderlessEffect;
		  private bool _disableRippleEffect;

		  public bool BorderlessEffect
		  {
			   get => this._borderlessEffect;
			   set
			   {
					this._borderlessEffect = value;
					this.UpdateBackground();
			   }
		  }

		  /// <summary>
		  /// When set, a tap shows no ripple: the view has no background.
		  /// </summary>
		  public bool DisableRippleEffect
		  {
			   get => this._disableRippleEffect;
			   set
			   {
					this._disableRippleEffect = value;
					this.UpdateBackground();
			   }
		  }

		  public TappableViewImpl(View view)
		  {
				this._view = view;
				this._view.Clickable = true;
				this.UpdateBackground();
		  }

		  /// <summary>
		  /// The choice rests on the disable flag alone: no background when it is set, the rounded
		  /// ripple drawable otherwise.
		  /// </summary>
		  private void UpdateBackground()
		  {
				if (this._disableRippleEffect)
				{
					 this._view.Background = null;
					 return;
				}

				this._view.SetBackgroundResource(Resource.Drawable.rounded_ripple_default);
		  }
	 }
}
