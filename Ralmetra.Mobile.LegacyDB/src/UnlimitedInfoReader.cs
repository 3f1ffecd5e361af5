/*
 * Loads the UnlimitedLog table into a list of subscription-status DTOs, one per row. Read selects
 * all columns, maps column names to ordinals, and fills each DTO partly in an object initializer
 * and partly by assignments afterwards, all through the same column lookup. Rows are added in the
 * order SQLite returns them, with no ordering, filtering or merging of duplicates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.LegacyDB.Models;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the subscription status rows, covering device limits, word allowance and audio access.
    /// </summary>
    public class UnlimitedInfoReader : BaseLegacyDbReader<IEnumerable<UnlimitedInfoDto>>
    {
        public override string TableName => "UnlimitedLog";

        protected override IEnumerable<UnlimitedInfoDto> Read(SqliteConnection connection)
        {
            // The list is filled while the reader is open and returned whole, because the reader
            // is disposed at the end of the using blocks. An empty table yields an empty list.
            var infos = new List<UnlimitedInfoDto>();

            using (var command = new SqliteCommand($"select * from {TableName}", connection))
            using (var reader = command.ExecuteReader())
            {
                // Maps column names to ordinals once, so each field can be looked up by name and
                // skipped if the column is absent.
                var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName));

                while (reader.Read())
                {
                    // curr_state and err_code are requested directly as their enum types rather
                    // than read as int and cast. Several columns map to differently named
                    // properties: seconds_left to SecondsTillExpiration, initial_words_limit to
                    // PurchaseWordLimit, and words_refill_count to AdditionalPurchaseCount. A
                    // rename must keep both sides in step.
                    var info = new UnlimitedInfoDto
                    {
                        LocalTimestampUtc = reader.GetValueIfColumnExists<long>(columns, "local_ts"),
                        ServerTimestampUtc = reader.GetValueIfColumnExists<long>(columns, "server_ts"),
                        SecondsTillExpiration = reader.GetValueIfColumnExists<long>(columns, "seconds_left"),
                        State = reader.GetValueIfColumnExists<UnlimitedState>(columns, "curr_state"),
                        ErrorCode = reader.GetValueIfColumnExists<Core.Comm.Packets.Responses.Unlimited.UnlimitedError>(columns, "err_code"),
                        ServerErrorMessage = reader.GetValueIfColumnExists<string>(columns, "err_msg"),
                        Hash = reader.GetValueIfColumnExists<string>(columns, "hash"),
                        PacketName = reader.GetValueIfColumnExists<string>(columns, "packet_name"),
                        TransferMethod = reader.GetValueIfColumnExists<string>(columns, "transfer_method"),

                        MaxTabletCount = reader.GetValueIfColumnExists<int>(columns, "tablet_count"),
                        MaxPhoneCount = reader.GetValueIfColumnExists<int>(columns, "smartphone_count"),
                        MaxEinkCount = reader.GetValueIfColumnExists<int>(columns, "eink_count"),
                        RecyclesLeft = reader.GetValueIfColumnExists<int>(columns, "recycles_left"),
                        WordsLeft = reader.GetValueOrNullIfColumnExists<int>(columns, "words_left"),
                        PurchaseWordLimit = reader.GetValueOrNullIfColumnExists<int>(columns, "initial_words_limit"),
                        AdditionalPurchaseCount = reader.GetValueIfColumnExists<int>(columns, "words_refill_count"),
                    };
                    
                    // These fields are assigned after construction but read the same way as the
                    // ones in the initializer.
                    info.SequenceNumber = reader.GetValueOrNullIfColumnExists<int>(columns, "seq_number");
                    // The refill price is kept as an already formatted string and is not parsed
                    // into a number here.
                    info.WordsRefillPriceFormatted = reader.GetValueIfColumnExists<string>(columns, "words_refill_price");
                    // any_device_count is stored as a value separate from the per-type tablet,
                    // phone and e-ink limits. Nothing here adds the per-type limits together.
                    info.MaxDeviceCount = reader.GetValueIfColumnExists<int>(columns, "any_device_count");
                    info.WordAutoPurchase = reader.GetValueIfColumnExists<bool>(columns, "words_auto_purchase");
                    info.CanAccessAudio = reader.GetValueIfColumnExists<bool>(columns, "has_audio_access");
                    info.CanAccessSingleAudiobook = reader.GetValueIfColumnExists<bool>(columns, "has_single_audio_access");
                    info.IsLibrary = reader.GetValueIfColumnExists<bool>(columns, "is_library");

                    infos.Add(info);
                }
            }

            return infos;
        }
    }
}
