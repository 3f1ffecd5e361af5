/*
 * Declares the update tab, which is initialised with an audiobook id and a voice id and shows a
 * lector name, a duration and an update command.
 */
using System.Windows.Input;
using Optional;

namespace Ralmetra.Player.Toc;

public interface IAudioUpdateViewModel : IAudioTab
{
    string LectorName { get; }
    string AudioDuration { get; }
    ICommand UpdateToLectorCommand { get; }
    void Init(Guid audiobookId, Guid audioVoiceId);
}
