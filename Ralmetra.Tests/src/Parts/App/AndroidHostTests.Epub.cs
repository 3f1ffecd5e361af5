using AndroidHost;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Tests.Parts.App;

public partial class AndroidHostTests
{
    /// <summary>
    /// Another app hands an .epub to the running MainActivity: the head publishes it to the import,
    /// the reader opens in front and stores the book on the shelf under the title the book names.
    /// </summary>
    [Test, Order(3)]
    public void ViewIntent_WithAnEpub_StoresTheBook_AndOpensTheReader()
    {
        var downloads = Directory.CreateDirectory(Path.Combine(_folder, "Download")).FullName;
        var path = ReaderTests.WriteEpub(downloads, ("Początek", "<p>Ala ma kota.</p>"));

        _host.Looper.Dispatch(() => _host.Runtime.Deliver(AndroidRuntime.ViewIntent(path)));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));

        var titles = IoCContainer.Instance.Resolve<IRealmFactory>()
            .UseRepository<IPublicationRepository, List<string>>(r => r.GetAllShelvePublications().Select(p => p.Title).ToList());
        CollectionAssert.Contains(titles, "Book");
        Assert.IsInstanceOf<Ralmetra.Droid.ViewerActivity>(_host.Runtime.Activity);

        // The reader closes and the app's main screen is back: the fixture's end closes MainActivity as it opened it.
        _host.Looper.Dispatch(_host.Runtime.Activity.Finish);
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(500));
    }

    /// <summary>A book download that fails to connect tells its reader so: its message comes from the app's localizer.</summary>
    [Test, Order(41)]
    public void DownloadError_OfAFailedConnection_ReadsAsANetworkError()
    {
        Assert.AreEqual(StringResources.err_network,
            Do(() => PublicationDownloadError.GeneralError(new Exception("failed to connect to 127.0.0.1")).ErrorMessage()));
    }
}
