using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Tests.Parts.Db;

[TestFixture]
public class SampleFileServiceTests
{
    [Test]
    public void SampleFileInTheDocumentFolderIsFoundAndDeleted()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        MobileDbModuleConfiguration.ConfigureContainer(IoCContainer.Instance);
        IoCContainer.Instance.RegisterConstant(Mock.Of<ISettingsReader>(r => r.GetSettings(It.IsAny<Func<IAppConfig, string>>()) == dir));
        var files = IoCContainer.Instance.Resolve<ISampleFileService>();
        var sample = new Sample { FileName = "sample-77.epub" };
        File.WriteAllText(Path.Combine(dir, sample.FileName), "epub");

        var before = files.CheckSampleIsAccessible(sample).HasValue;
        files.DeleteSampleFile(sample);

        Assert.That((before, files.CheckSampleIsAccessible(sample).HasValue), Is.EqualTo((true, false)));
        Assert.That(Directory.GetFiles(dir), Is.Empty);
        Directory.Delete(dir);
    }
}
