/*
 * Query options are kept in a SerializableMap keyed by the ordinals of the Fields enum, so the
 * map's encoding is the wire form. Nullable int options are stored as -1 for null, and the getters
 * turn -1 back into null. Limit also rejects values outside 1..MaxAllowedLimit before storing
 * them. The reading constructor wraps a map read from the stream, and ToByteArray returns the
 * map's encoding.
 */
using System;
using System.IO;
using System.Text;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Exceptions;

namespace Ralmetra.Core.Comm.Data.Filters
{ 
    public sealed class OptionsData
    {
        public const int MaxAllowedLimit = 1000;
        /// <summary>
        /// The member ordinals are the map keys, so reordering or inserting members changes the
        /// keys that existing data is read with.
        /// </summary>
        enum Fields
        {
            TrashData,
            CoverWidth,
            PlayerImageWidth,
            Limit,
            NextPageToken
        }

        public bool IncludeTrashData
        {
            get { return map.GetBool((int)Fields.TrashData, false); }
            set { map.PutBool((int)Fields.TrashData, value); }
        }
        /// <summary>
        /// For example, 0 throws, 1000 is stored and 1001 throws; null writes -1, which reads back
        /// as null.
        /// </summary>
        public int? Limit
        {
            get { var result = map.GetInt((int)Fields.Limit, -1);
                return result == -1 ? (int?)null : result;
            }
            set { if (value == null) map.PutInt((int)Fields.Limit, -1);
                else
                {
                    if(value <= 0) throw new ArgumentOutOfRangeException(nameof(Limit), value, "must be positive");
                    if(value > MaxAllowedLimit) throw new ArgumentOutOfRangeException(nameof(Limit), value, $"must not be larger that {MaxAllowedLimit}");
                    map.PutInt((int)Fields.Limit, (int) value);
                } }
        }
        public string NextPageToken
        {
            get { return map.GetString((int)Fields.NextPageToken); }
            set { map.PutString((int)Fields.NextPageToken, value); }
        }
        /// <summary>
        /// There is no range check, so storing -1 explicitly reads back as null; PlayerImageWidth
        /// behaves the same way.
        /// </summary>
        public int? CoverWidth
        {
            get
            {
                var result = map.GetInt((int)Fields.CoverWidth, -1);
                return result == -1 ? null : (int?)result;
            }
            set
            {
                int res = (value == null ? -1 : (int)value);
                map.PutInt((int) Fields.CoverWidth, res);
            }
        }

        public int? PlayerImageWidth
        {
            get
            {
                var result = map.GetInt((int)Fields.PlayerImageWidth, -1);
                return result == -1 ? null : (int?)result;
            }
            set
            {
                int res = (value == null ? -1 : (int)value);
                map.PutInt((int)Fields.PlayerImageWidth, res);
            }
        }

        readonly SerializableMap map;

        public OptionsData()
        {
            map = new SerializableMap();
        }

        internal OptionsData(BinaryReader reader)
        {
            map = new SerializableMap(reader);
        }

        internal byte[] ToByteArray()
        {
            return map.ToByteArray();
        }
    }
}
