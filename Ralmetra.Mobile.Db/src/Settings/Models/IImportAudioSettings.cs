using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using System;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// What the import of the older app's settings and a reset to defaults change on AudioSettings.
    /// </summary>
    public interface IImportAudioSettings
    {
        void ImportLegacyData(AudioSettingsDto dto);

        void RestoreDefault();

        void RestoreDefault(IPlatformInfo platformInfo);
    }
}
