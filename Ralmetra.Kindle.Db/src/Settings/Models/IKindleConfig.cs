/*
 * The stored Kindle device configuration: a document folder marked NotNull, and device details
 * exposed as Option values. SaveKindleConfig records the device id, serial number and .dat file
 * path in a single call. Separate methods update the device root path and the last run date.
 */
using System;
using JetBrains.Annotations;
using Optional;

namespace Ralmetra.Kindle.Db.Settings.Models;

public interface IKindleConfig : IKindleConfigItem
{
    [NotNull] public string DocumentFolder { get; }

    public Option<string> SerialNumberFilePath { get; }

    public Option<string> SerialNumber { get; }

    public Option<long> DeviceId { get; }

    public Option<string> DeviceRootPath { get; }

    public Option<DateTimeOffset> LastRunDate { get; }

    void SaveKindleConfig(long deviceId, [NotNull] string serialNumber, [NotNull] string datFilePath);

    void UpdateDeviceRootPath(string deviceRootPath);

    void UpdateLastRun();
}
