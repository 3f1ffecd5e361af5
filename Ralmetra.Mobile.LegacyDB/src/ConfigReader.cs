using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Mono.Data.Sqlite;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the single configuration row, decrypting the stored password and device id when a user
    /// name is present.
    /// </summary>
    public class ConfigReader : BaseLegacyDbReader<ConfigDto>
    {
        public override string TableName { get; } = LegacyDbTables.Config.ToString();

        protected override ConfigDto Read(SqliteConnection connection)
        {
            using (var cmd = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                     // An empty Config table returns null rather than an all-default DTO, so
                     // callers must handle null.
                     if (!reader.Read())
                     {
                         return null;
                     }

                    var dto = new ConfigDto
                    {
                        Country = reader.GetValueIfColumnExists<string>(columns, "country"),
                        DocumentFolder = reader.GetValueIfColumnExists<string>(columns, "document_folder"),
                        LastSync = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_sync"),
                        ServerAddress = reader.GetValueIfColumnExists<string>(columns, "server_address"),
                        ServerPort = reader.GetValueIfColumnExists<string>(columns, "server_core_port"),
                        UserName = reader.GetValueIfColumnExists<string>(columns, "username"),
                        VendorId = reader.GetValueIfColumnExists<string>(columns, "vendor_id"),
                        TempFolder = reader.GetValueIfColumnExists<string>(columns, "temp_folder"),
                        LanLocale = reader.GetValueIfColumnExists<string>(columns, "lan_locale"),
                        RalmetraUserName = reader.GetValueIfColumnExists<string>(columns, "ralmetra_login"),
                        NewWordsRead = reader.GetValueIfColumnExists<int>(columns, "new_words_read"),
                        UserBrand = reader.GetValueIfColumnExists<string>(columns, "user_brand")
                    };
                    // An empty user name is treated as no login, so decryption is skipped.
                    if (dto.UserName == string.Empty)
                    {
                        dto.UserName = null;
                    }
                    if (dto.UserName != null)
                    {
                        var password = reader.GetValueIfColumnExists<byte[]>(columns, "password");

                        // The keys depend on both user name and vendor id, so Init must run before
                        // ComponentOne and ComponentTwo are read.
                        EncryptionTools.Init(dto.UserName, dto.VendorId);
                        var key = EncryptionTools.ComponentOne;

                        // The password uses the same key for both arguments, while the device id
                        // below takes ComponentTwo plus that same key.
                        dto.Password = DecryptingStream.DecryptString(password, key, key);

                        var deviceId = reader.GetValueIfColumnExists<byte[]>(columns, "device_id");

                        var keyIv = EncryptionTools.ComponentTwo;
                        var encKeySalt = key;

                        // The decrypted device id text must parse as a long; otherwise long.Parse
                        // throws and the whole read fails.
                        dto.DeviceId = long.Parse(DecryptingStream.DecryptString(deviceId, keyIv, encKeySalt));
                    }

                    var lastRun = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_run");

                    if (lastRun.HasValue)
                    {
                        // ToUniversalTime treats an Unspecified DateTime as local time before
                        // converting it to UTC.
                        dto.LastRunUtc = new System.DateTimeOffset(lastRun.Value.ToUniversalTime());
                    }

                    // A missing column or NULL value gives the enum's default member.
                    dto.UserDomain = reader.GetValueIfColumnExists<Domain>(columns, "userdomain", default(Domain));

                    return dto;
                }
            }
        }
    }
}
