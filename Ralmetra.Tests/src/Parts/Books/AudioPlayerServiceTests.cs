using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Tests.Parts.Books
{
    [TestFixture]
    public class AudioPlayerServiceTests
    {
        private string _file;
        private AudioPlayerService _player;
        private AudioListModel _list;

        /// <summary>A 10-second "MP3": one MPEG-1 layer III frame header (128 kbit/s, 44.1 kHz, stereo) and silence.</summary>
        [SetUp]
        public void SetUp()
        {
            _file = Path.GetTempFileName();
            var data = new byte[160000];
            new byte[] { 0xFF, 0xFB, 0x90, 0x44 }.CopyTo(data, 0);
            File.WriteAllBytes(_file, data);

            var decoder = new Mock<IAudioDecoderService>();
            decoder.Setup(d => d.Open(_file)).Returns(() => File.OpenRead(_file));
            var files = new Mock<IAudioFileNotificationService>();
            files.Setup(f => f.AudioFileChangesStream).Returns(Observable.Never<AudioFileEvent>());
            var schedules = new Mock<IScheduleProvider>();
            schedules.Setup(s => s.UiScheduler).Returns(Scheduler.Immediate);
            schedules.Setup(s => s.TaskPool).Returns(Scheduler.Default);

            _list = new AudioListModel(1, 7, decoder.Object)
            {
                AudioFiles = new[] { new AudioFileModel { Number = 0, LocalFilePath = _file, LengthInSeconds = 10, IsReadyToPlayback = true } }
            };
            _player = new AudioPlayerService(BassAudioLibrary.Instance, files.Object, schedules.Object, new Mock<ILogService>().Object);
            _player.InitializeAudioList(_list);
        }

        [TearDown]
        public void TearDown()
        {
            _player.Stop();
            File.Delete(_file);
        }

        [Test]
        public void PlayPauseSeek_OnTheDevice_StateAndPositionFollow()
        {
            _player.Play();
            Assert.That(_player.State, Is.EqualTo(PlayerState.Playing));

            _player.Pause();
            Assert.That(_player.State, Is.EqualTo(PlayerState.Paused));

            _player.SeekStarted();
            _list.CurrentAudioFile.CurrentPosition = 6;
            _player.SeekToPosition();
            _player.Play();
            _list.CurrentAudioFile.CurrentPosition = 0;

            // the position poll (every 250 ms) reads the device, which plays on from second 6
            Assert.That(() => _list.CurrentAudioFile.CurrentPosition, Is.EqualTo(6).After(2000, 50));
            Assert.That(_player.State, Is.EqualTo(PlayerState.Playing));
        }

        [Test]
        public void CreateStream_WhileTheFirstFileIsOpen_ClosesIt_AndFreeingTheFirstChannelLeavesTheSecondFileOpen()
        {
            var library = BassAudioLibrary.Instance;
            var first = File.OpenRead(_file);
            var second = File.OpenRead(_file);
            var decoder = new Mock<IAudioDecoderService>();
            decoder.SetupSequence(d => d.Open(_file)).Returns(first).Returns(second);
            Assert.IsTrue(library.Initialize());
            try
            {
                var firstChannel = library.CreateStream(decoder.Object, _file);
                library.CreateStream(decoder.Object, _file);
                Assert.IsFalse(first.CanRead, "the first file is still open");

                library.FreeStream(firstChannel);
                Assert.IsTrue(second.CanRead, "the second file was closed");
            }
            finally
            {
                library.Free();
            }
        }

        [Test]
        public void Play_FileNotReady_NotifiesAndStaysStopped()
        {
            _list.CurrentAudioFile.IsReadyToPlayback = false;
            AudioNotReadyNotification notification = null;
            _player.RequestForNotReadyFileStream.Subscribe(n => notification = n);

            _player.Play();

            Assert.That(notification.RequestedFile, Is.SameAs(_list.CurrentAudioFile));
            Assert.That(_player.State, Is.EqualTo(PlayerState.NotInitialized));
        }
    }
}
