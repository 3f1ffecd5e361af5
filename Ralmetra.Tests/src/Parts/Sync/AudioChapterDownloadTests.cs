using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Optional.Unsafe;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// An audiobook chapter fetched by AudioFilesDownloadManager through AudioFileStreamReceiver from
    /// the link the book service stand-in gives for it, and checked to open.
    /// </summary>
    [TestFixture]
    public class AudioChapterDownloadTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("audio-download");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task Chapter_IsWrittenToItsFileAndFinishes()
        {
            byte[] audio = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(_account.Server.AudioFileOf(77, 0)));
            File.WriteAllBytes(_account.Server.AudioFileOf(77, 0), audio);
            var path = Path.Combine(_account.Root, "docs", "77", "0.mp3");
            var audiobook = new Publication { RemoteId = 77, Version = 1, Title = "Heard", ContentTypeValue = (int)ContentType.Audio };
            var chapter = new AudioChapter { PublicationValue = audiobook, FileIndex = 0, Size = audio.Length, Title = "One",
                LocalFilePath = path };
            var chapterId = chapter.LocalId;
            _account.RealmFactory.WithRealm(realm => realm.Write(() => { realm.Add(audiobook); realm.Add(chapter); }));

            var container = _account.Container;
            container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            container.RegisterConstant(new Mock<IAudioFileNotificationController>().Object);
            container.RegisterConstant<IDownloadStreamReceiver<AudioFileDownloadItem>>(
                new AudioFileStreamReceiver(new ExtendedStorageManager(), container.Resolve<IConnectionFactory>()));
            var manager = new AudioFilesDownloadManager(container);
            var done = manager.DownloadEventsStream
                .FirstAsync(e => e.EventType is DownloadManagerEventType.DownloadFinished or DownloadManagerEventType.DownloadError).ToTask();

            manager.Enqueue(_account.RealmFactory.WithRealm(realm =>
                AudioFileDownloadItem.Create(_account.RealmFactory.GetById<IAudioChapter>(realm, chapterId).ValueOrFailure(), AudioDownloadPriority.Immediate)));
            manager.Start();

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            Assert.That(done.Result.EventType, Is.EqualTo(DownloadManagerEventType.DownloadFinished));
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(audio));
        }
    }
}
