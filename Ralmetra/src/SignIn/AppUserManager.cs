using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Player;

namespace Ralmetra.SignIn;

/// <summary>
/// The app's user manager: the sign-in, registration and logout of Ralmetra.Mobile.Sync's UserManager, with the
/// app's player stopped on logout.
/// </summary>
public class AppUserManager : UserManager
{
    private readonly IContainer _container;

    public AppUserManager(IContainer container) : base(container)
    {
        _container = container;
    }

    /// <summary>
    /// Stops what plays and drops the playing list, so nothing plays the logged-out user's books.
    /// </summary>
    protected override void StopPlayback()
    {
        var playbackService = _container.Resolve<IRalmetraPlaybackService>();
        if (playbackService.State != PlayerState.NotInitialized)
        {
            playbackService.StopAndClear();
        }
    }
}
