using Android.App;
using Optional.Unsafe;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindleSerialNumberManagerTests
{
    private string _root = null!;

    [SetUp]
    public void SetUp()
    {
        _root = Path.Combine(Path.GetTempPath(), "kindle-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(_root, "documents"));
        Application.DataFolder = Path.Combine(_root, "data");
        _ = new Application();
    }

    [TearDown]
    public void TearDown() => Directory.Delete(_root, true);

    [Test]
    public void StoredSerialIsReadBackFromTheReadersDocumentsFolder()
    {
        var manager = new KindleSerialNumberManager();
        var readerRoot = "file://" + _root;

        var stored = manager.StoreSerialNumberInFile(readerRoot, KindleDeviceSerialNumber.Create("G000K91234567890"));
        var read = manager.ReadSerialNumberFromFile(readerRoot);

        Assert.That(File.ReadAllText(Path.Combine(_root, "documents", "ralmetra_settings.dat")), Is.EqualTo("G000K91234567890"));
        Assert.That((string)read.ValueOrFailure().SerialNumber, Is.EqualTo("G000K91234567890"));
        Assert.That(read.ValueOrFailure().Path, Is.EqualTo(stored.ValueOrFailure()));
    }
}
