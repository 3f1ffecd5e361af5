/*
 * Two unrelated helpers: byte arrays combined byte by byte, and a data reader that hashes column
 * names before each lookup. Byte sums and differences wrap modulo 256 under C#'s default unchecked
 * arithmetic. For the overlapping length, ApplyDiff(second, DiffArrays(first, second)) gives back
 * first.
 */
using System;
using System.Data;

using Mono.Data.Sqlite;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Concurrent;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    /// <summary>
    /// Byte array diff helpers.
    /// </summary>
    public static class ArrayUtils
    {
        /// <summary>
        /// Adds the arrays byte by byte; the result is as long as the longer input. Past the end of
        /// the shorter input, each position is a copy of the longer one. Example: data [250, 3] and
        /// diff [10] give [4, 3], since 260 wraps to 4.
        /// </summary>
        public static byte[] ApplyDiff(byte[] data, byte[] diff)
        {
            byte[] res = new byte[Math.Max(data.Length, diff.Length)];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = 0;
                if (i < data.Length)
                {
                    res[i] += data[i];
                }
                if (i < diff.Length)
                {
                    res[i] += diff[i];
                }
            }
            return res;
        }

        /// <summary>
        /// The result length is the shorter input's, so trailing bytes of the longer array are
        /// dropped. Example: [4, 3] minus [250] gives [10], since -246 wraps to 10.
        /// </summary>
        public static byte[] DiffArrays(byte[] first, byte[] second)
        {
            byte[] res = new byte[Math.Min(first.Length, second.Length)];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = (byte)(first[i] - second[i]);
            }
            return res;
        }
    }

	class EncryptedReader : ThreadSafeReader
	{
		EncryptedDatabase encDb;
		
		internal EncryptedReader(IDataReader r, EncryptedDatabase db, ThreadSafeCommand comm) : base(r, db, comm, false)
		{
			encDb = db;
		}
		
		/// <summary>
		/// Only the string indexer is overridden; the name is passed through hashColumnName on the
		/// owning database before the base lookup.
		/// </summary>
		public override object this[string name] {
			get {
				return base [encDb.hashColumnName(name)];
			}
		}
	}
}
