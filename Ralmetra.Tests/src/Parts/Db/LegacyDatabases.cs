using Mono.Data.Sqlite;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.LegacyDB;

namespace Ralmetra.Tests.Parts.Db;

/// <summary>
/// The older version's databases of a signed-in user in a folder, with the tables its config and
/// SqlDocDb created: conf.db3 (the Config of jan, password "secret" and device id 4711 encrypted
/// as Ralmetra.Mobile.LegacyDB reads them with the device of the container's IPlatformInfo; the reader's ViewerConfig:
/// volume keys off, time till the chapter's end on) and doc.db3 (three books with their last
/// positions, two bookmarks).
/// </summary>
internal static class LegacyDatabases
{
    public static readonly DateTime Stamp = new(2019, 5, 4, 10, 30, 0);

    public static void Write(string dir)
    {
        EncryptionTools.Init("jan", null);
        var key = EncryptionTools.ComponentOne;
        Run(dir, "conf.db3", @"CREATE TABLE  Config(document_folder varchar(255) NOT NULL, last_sync datetime DEFAULT NULL, server_address varchar(255) NOT NULL,
            server_core_port int NOT NULL DEFAULT 8000, username varchar(255) NOT NULL, password varbinary(255) DEFAULT NULL, vendor_id varchar(255) DEFAULT NULL,
            temp_folder varchar(255) NOT NULL, device_id varbinary(32) DEFAULT NULL, lan_locale varchar(5) NOT NULL default 'pl', last_run datetime default null,
            userdomain varchar(255) NULL, ralmetra_login varchar(255) NULL, new_words_read int not null default 0, country varchar(5) DEFAULT NULL, user_brand varchar(255) NULL);
            INSERT INTO Config(document_folder, server_address, username, password, temp_folder, device_id, country) VALUES (@f, '127.0.0.1', 'jan', @p, @f, @d, 'pl');
            CREATE TABLE ViewerConfig(key varchar(64) PRIMARY KEY, value varchar(255));
            INSERT INTO ViewerConfig(key, value) VALUES ('volume_ctrl', '0'), ('chpt_time', '1');",
            ("@f", dir), ("@p", EncryptingStream.EncryptString("secret", key, key)), ("@d", EncryptingStream.EncryptString("4711", EncryptionTools.ComponentTwo, key)));
        Run(dir, "doc.db3", @"CREATE TABLE  Document(id bigint PRIMARY KEY, name varchar(128) NOT NULL, author nvarchar(100) NULL, id_category bigint NOT NULL, is_imported bit NOT NULL DEFAULT 0);
            CREATE TABLE  Version(id INTEGER PRIMARY KEY, size bigint NOT NULL DEFAULT 0, id_document bigint NOT NULL, version_number bigint NOT NULL, download_date datetime NOT NULL,
            publish_date datetime NOT NULL, file_name varchar(128) UNIQUE NOT NULL, last_access_pos int NULL, content_type int NOT NULL DEFAULT 1, last_position_sync datetime null);
            CREATE TABLE Text_Fragment(id bigint PRIMARY KEY, id_version bigint NOT NULL, name nvarchar(128) DEFAULT NULL, guid varchar(40) NOT NULL UNIQUE, version bigint NOT NULL,
            last_sync_version bigint DEFAULT NULL, text_start bigint NOT NULL, text_length bigint NOT NULL DEFAULT 0, content ntext DEFAULT NULL, is_bookmark bit NOT NULL DEFAULT 1,
            date_created datetime NOT NULL, removed bit NOT NULL DEFAULT 0);
            INSERT INTO Document(id, name, author, id_category) VALUES (77, 'Lalka', 'B. Prus', 3), (78, 'Potop', 'H. Sienkiewicz', 3), (79, 'Wesele', 'S. Wyspiański', 3);
            INSERT INTO Version(id, size, id_document, version_number, download_date, publish_date, file_name, last_access_pos) VALUES
                (4, 900, 77, 2, @t, @t, 'lalka.epub', 5120), (5, 800, 78, 1, @t, @t, 'potop.epub', 300), (6, 700, 79, 1, @t, @t, 'wesele.epub', 12000);
            INSERT INTO Text_Fragment(id, id_version, name, guid, version, text_start, date_created) VALUES (1, 4, 'ch 2', @g, 5, 1200, @t), (2, 6, 'act 3', @h, 5, 11000, @t);",
            ("@t", Stamp), ("@g", Guid.NewGuid().ToString()), ("@h", Guid.NewGuid().ToString()));
    }

    private static void Run(string dir, string file, string sql, params (string Name, object Value)[] values)
    {
        using var conn = new SqliteConnection($"Data Source={Path.Combine(dir, file)};");
        conn.Open();
        var cmd = new SqliteCommand(sql, conn);
        foreach (var (name, value) in values) cmd.Parameters.Add(new SqliteParameter(name, value));
        cmd.ExecuteNonQuery();
    }
}
