using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Publications.Audio;
using Optional;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Player.Toc;

/// <summary>
/// The update tab: the other lector (narrator) of the book and the length of that recording;
/// updating makes that voice the book's default and tells the player through
/// AudioUpdateEvents.UpdateToLector.
/// </summary>
public class AudioUpdateViewModel : BindableBase, IAudioUpdateViewModel
{
    private readonly IContainer _container;
    private Option<AudioContentInfo> _lector;
    private string _lectorName;
    private string _audioDuration;

    public AudioUpdateViewModel(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        UpdateToLectorCommand = new DelegateCommand(UpdateToLector);
    }

    public string LectorName
    {
        get => _lectorName;
        private set => SetProperty(ref _lectorName, value);
    }

    public string AudioDuration
    {
        get => _audioDuration;
        private set => SetProperty(ref _audioDuration, value);
    }

    public ICommand UpdateToLectorCommand { get; }

    public void Init(Guid audiobookId, Guid audioVoiceId)
    {
        var realmFactory = _container.Resolve<IRealmFactory>();
        realmFactory.WhenExists<IAudioVoice>(audioVoiceId, voice =>
        {
            _lector = AudioContentInfo.LectorUpdate(voice.LocalId, voice.AudiobookRemoteId).Some();
            LectorName = voice.LectorName;
            var seconds = realmFactory.GetRealmRepository<IPublicationRepository>(RealmHolder.Instance)
                .GetAudiobookByRemoteId(voice.AudiobookRemoteId)
                .Map(audiobook => audiobook.Chapters.Sum(chapter => chapter.TotalSeconds));
            AudioDuration = seconds.Map(s => TimeSpan.FromSeconds(s).ToString(@"hh\:mm\:ss")).ValueOr(string.Empty);
        });
    }

    private void UpdateToLector()
    {
        _lector.MatchSome(lector => _container.Resolve<IAudioContentService>().UpdateToLector(lector, true)
            .Subscribe(_ => AudioUpdateEvents.UpdateToLector.Publish(lector)));
    }
}
