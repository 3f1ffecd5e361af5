using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Reader.Sync.Events;
using Ralmetra.Tests.Parts.Books;
using StubServer;

namespace Ralmetra.Tests.Parts.Engine
{
    /// <summary>
    /// The older engine's activation and full sync against the book service stand-in, through its
    /// own connection factory (the configured server and core port, the secured calls on the SSL
    /// offset as the store configurators set it).
    /// </summary>
    [TestFixture]
    public class OlderSyncTests
    {
        private BookServer _server;
        private string _books;

        [OneTimeSetUp]
        public void StartServer()
        {
            string dir = EngineHost.Start();
            _books = Directory.CreateDirectory(Path.Combine(dir, "server-books")).FullName;
            File.WriteAllBytes(Path.Combine(_books, "book.epub"), TestEpub.Create().ToArray());
            // Another book: the download on demand asks the service for its one document by id.
            File.WriteAllBytes(Path.Combine(_books, "other.epub"), TestEpub.Create(title: "Other").ToArray());
            _server = new BookServer(LocalHttpServer.FreePort(), _books, "jan", "secret");
            _server.Start();
            Config.Instance.ServerAddress = "127.0.0.1";
            Config.Instance.CoreServerPort = _server.Port;
            SslCoreWrapper.SSL_PORT_OFFSET = 363;
        }

        [OneTimeTearDown]
        public void StopServer() => _server.Dispose();

        [Test, Order(1)]
        public void ActivatesTheDeviceThenSyncsTheShelfAndDownloadsABookOnDemand()
        {
            var container = new DryIocAdapter();
            var translator = new Mock<INativeErrorTranslator>();
            translator.Setup(t => t.Translate(It.IsAny<Exception>())).Returns(Optional.Option.None<string>());
            container.RegisterConstant(translator.Object);
            IoCContainer.ConfigureContainer(container);
            container.RegisterConstant<ILocalize>(Localize.Instance);

            Assert.That(Activation.Activate("jan", "wrong", out string refused), Is.False);
            Assert.That(refused, Is.Not.Empty);
            Assert.That(Config.Instance.IsActivated, Is.False);

            Assert.That(Activation.Activate("jan", "secret", out string error), Is.True, error);
            Assert.That(Config.Instance.IsActivated, Is.True);
            Assert.That(Config.Instance.UserName, Is.EqualTo("jan"));

            var states = new System.Collections.Generic.List<SyncStateEventArgs>();
            StateChangeHandler record = e => states.Add(e);
            SyncManager.Instance.OnStateChanged += record;
            try
            {
                SyncManager.Instance.updateAll();
            }
            finally
            {
                SyncManager.Instance.OnStateChanged -= record;
            }

            Assert.That(states.Select(s => s.currentState), Does.Not.Contain(SyncState.Failed), string.Join(", ", states.Select(s => s.currentState + " " + s.error)));
            Assert.That(states.Last().currentState, Is.EqualTo(SyncState.Finally));
            Assert.That(states.Last().progress, Is.EqualTo(100));
            Assert.That(SyncManager.Instance.IsInProgress, Is.False);

            var book = _server.Library.Books.Single(b => b.File == "book.epub");
            VersionInfo stored = DocumentInfo.getById(book.Id).LatestVersion;
            Assert.That(stored.Version, Is.EqualTo(book.Version));
            Assert.That(DocumentInfo.getById(book.Id).Author, Is.EqualTo("Ann Author"));
            ContentInfo content = stored.GetContent().Single();
            Assert.That(content.IsNotDownloaded, Is.True, "EPUB content is downloaded when it is opened (lazy)");

            var task = SyncManager.Instance.StartDownloadContent(content, null);
            task.WaitForEnd();
            Assert.That(task.State, Is.EqualTo(ContentDownloadState.SUCCEED));
            Assert.That(task.Progress, Is.EqualTo(100));
            content = DocumentInfo.getById(book.Id).LatestVersion.GetContent().Single();
            Assert.That(content.IsDownloaded, Is.True);
            string path = Docs.GetContentAbsolutePath(stored.FileName, content.Filename);
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(File.ReadAllBytes(Path.Combine(_books, "book.epub"))));
        }

        /// <summary>
        /// On the device activated above, a collection of both books, saved and synced, is read back
        /// with both from the engine's database (a reopened engine loads it from there).
        /// </summary>
        [Test, Order(2)]
        public void ACollectionIsSavedWithItsBooks()
        {
            long[] versions = _server.Library.Books.Select(b => DocumentInfo.getById(b.Id).LatestVersion.Id).ToArray();
            IBookShelf shelf = UserItemFactory.Bookshelves.create("Ulubione");
            foreach (long id in versions)
            {
                shelf.addDocument(VersionInfo.getById(id));
            }
            shelf.save();
            SyncManager.Instance.updateAll();

            long stored = UserItemFactory.Bookshelves.getByName("Ulubione").Id;
            CollectionAssert.AreEquivalent(versions, UserItemFactory.Bookshelves.GetAllDocumentIdsInCollection(stored));
        }
    }
}
