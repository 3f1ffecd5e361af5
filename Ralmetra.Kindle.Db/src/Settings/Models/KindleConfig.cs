using System;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Models;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.Settings.Models;

/// <summary>
/// The one stored Kindle configuration (key 1): the local documents folder and the attached Kindle.
/// </summary>
[Preserve(AllMembers = true)]
public class KindleConfig : RealmObject, IKindleConfig
{
    [PrimaryKey]
    public int Id { get; set; } = 1;

    public string DocumentFolder { get; set; } = string.Empty;

    public string SerialNumberFilePathValue { get; set; }

    public string SerialNumberValue { get; set; }

    public long? DeviceIdValue { get; set; }

    public string DeviceRootPathValue { get; set; }

    public DateTimeOffset? LastRunDateValue { get; set; }

    public Option<string> SerialNumberFilePath => SerialNumberFilePathValue.SomeNotNull();

    public Option<string> SerialNumber => SerialNumberValue.SomeNotNull();

    public Option<long> DeviceId => DeviceIdValue.HasValue ? Option.Some(DeviceIdValue.Value) : Option.None<long>();

    public Option<string> DeviceRootPath => DeviceRootPathValue.SomeNotNull();

    public Option<DateTimeOffset> LastRunDate =>
        LastRunDateValue.HasValue ? Option.Some(LastRunDateValue.Value) : Option.None<DateTimeOffset>();

    public static KindleConfig CreateDefault(IKindlePlatformInfo kindlePlatformInfo)
    {
        if (kindlePlatformInfo == null) throw new ArgumentNullException(nameof(kindlePlatformInfo));
        return new KindleConfig { DocumentFolder = kindlePlatformInfo.KindleDocumentsDir };
    }

    public void SaveKindleConfig(long deviceId, string serialNumber, string datFilePath)
    {
        if (serialNumber == null) throw new ArgumentNullException(nameof(serialNumber));
        if (datFilePath == null) throw new ArgumentNullException(nameof(datFilePath));
        this.WriteIfManaged(() =>
        {
            DeviceIdValue = deviceId;
            SerialNumberValue = serialNumber;
            SerialNumberFilePathValue = datFilePath;
        });
    }

    public void UpdateDeviceRootPath(string deviceRootPath) => this.WriteIfManaged(() => DeviceRootPathValue = deviceRootPath);

    public void UpdateLastRun() => this.WriteIfManaged(() => LastRunDateValue = DateTimeOffset.Now);

    /// <summary>
    /// Forgets the attached Kindle; the documents folder stays.
    /// </summary>
    public void RestoreDefault() => this.WriteIfManaged(() =>
    {
        DeviceIdValue = null;
        SerialNumberValue = null;
        SerialNumberFilePathValue = null;
        DeviceRootPathValue = null;
        LastRunDateValue = null;
    });
}
