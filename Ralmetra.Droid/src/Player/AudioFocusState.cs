/*
 * Audio focus levels for the player: no focus without ducking, no focus with ducking allowed, or
 * focused.
 */
namespace Ralmetra.Droid.Player
{
	public enum AudioFocusState
	{
		AudioNoFocusNoDuck,
		AudioNoFocusCanDuck,
		AudioFocused
	}
}
