using System.Collections.Generic;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Registers one reader for each legacy data type, keyed by its result type, so the migrator
    /// can resolve readers through the container.
    /// </summary>
    public static class LegacyDBModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterType<ILegacyDbKeyValueReader<AccountInfoDto>, AccountInfoReader>();
            container.RegisterType<ILegacyDbKeyValueReader<KeyValueStoreDto>, KeyValueStoreReader>();
            container.RegisterType<ILegacyDbKeyValueReader<AudioSettingsDto>, AudioSettingsReader>();
            container.RegisterType<ILegacyDbKeyValueReader<ViewerConfigDto>, ViewerConfigReader>();
            container.RegisterType<ILegacyDbKeyValueReader<GuiDto>, GuiReader>();
            container.RegisterType<ILegacyDbKeyValueReader<SyncSettingsDto>, SyncSettingsReader>();
            container.RegisterType<ILegacyDbKeyValueReader<ConfigDto>, ConfigReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<UnlimitedInfoDto>>, UnlimitedInfoReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<VersionInfoDto>>, VersionInfoReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<TimeStatsDto>>, TimeStatsReader>();
            container.RegisterType<ILegacyDbKeyValueReader<SyncDatesDto>, SyncDatesReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<ContentDto>>, ContentReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<TextFragmentDto>>, TextFragmentReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<BookShelfDto>>, BookShelfReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<BookShelfItemDto>>, BookShelfItemReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<DocumentDto>>, DocumentReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<Models.Audio.AudioTocDto>>, AudioTocReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<Models.Audio.AudioContentDto>>, AudioContentReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<DocumentKeyDto>>, DocumentKeyReader>();
            container.RegisterType<ILegacyDbKeyValueReader<IEnumerable<ExternalAccount>>, ExternalAccountsReader>();

            // Every resolve returns the same lazily created SqliteService.
            container.RegisterType<ISqliteService>(() => SqliteService.Instance);
        }
    }
}
