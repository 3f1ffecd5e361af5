/*
 * Treats PlayerState as flags: a state counts as playing whenever its Playing bit is set.
 */
namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public static class PlayerStateExtensions
    {
        public static bool IsPlaying(this PlayerState state)
        {
            return (state & PlayerState.Playing) != 0;
        }
    }
}
