/*
 * Carries a logout as keyed entries of a dictionary packet: a session id, confirmed publications
 * and revoked book ids. Confirmed items are kept in a local list. Each AddConfirmedItems call
 * mirrors that list into two entries: a 16-bit count, and a blob of 16 bytes per item that
 * GetConfirmedItems decodes. The getters read the dictionary, not the list, so a packet built from
 * a stream reports what it received. Its list starts empty, though, so adding items to such a
 * packet replaces the received ones.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
namespace Ralmetra.Core.Comm.Packets.Requests
{
    public class LogoutRequestNew : AbstractDictionaryPacket, ISessionRequest
    {
        /// <summary>
        /// The member order sets the dictionary keys (0 to 3), so reordering members changes the
        /// keys on the wire.
        /// </summary>
        private enum Fields : int
        {
            ConfirmedPublications,
            ConfirmedCount,
            RevokedPublications,
            SessionId,
        }

        /// <summary>
        /// Source that SaveConfirmed packs into the blob; the getters do not read it.
        /// </summary>
        private readonly List<PublicationId> confirmedItems = new List<PublicationId>();

        public LogoutRequestNew()
        {
            Type = (short)Enums.Commands.LOGOUT_CONFIRM_NEW;
        }

        internal LogoutRequestNew(BinaryReader reader) : base(reader)
        { }

        public string SessionId
        {
            get
            {
                return GetString((ushort)Fields.SessionId);
            }
            set
            {
                PutString((ushort)Fields.SessionId, value);
            }
        }

        public short ConfirmedItemsCount
        {
            get
            {
                return GetShort((ushort)Fields.ConfirmedCount);
            }
            private set
            {
                PutShort((ushort)Fields.ConfirmedCount, value);
            }
        }

        public long[] RemovedBooks
        {
            get
            {
                var b = GetItem((ushort)Fields.RevokedPublications);
                if (b == null) return null;

                // Groups the bytes by index / 8 and turns each group into one long with
                // BitConverter, so 16 bytes give two longs. The stored length must be a multiple
                // of 8, because a shorter last group makes ToInt64 throw.
                return b.Select((byte v, int idx) => new { Byte = v, Index = idx }).GroupBy(x => x.Index / 8).Select(g => BitConverter.ToInt64(g.Select(x => x.Byte).ToArray(), 0)).ToArray();
            }
            set
            {
                // Null is passed to PutItem as is instead of being packed.
                if (value == null)
                {
                    PutItem((ushort)Fields.RevokedPublications, null);
                    return;
                }
                // Each long becomes 8 bytes in the machine's byte order, which the getter reads
                // back the same way.
                byte[] data = value.SelectMany(BitConverter.GetBytes).ToArray();
                PutItem((ushort)Fields.RevokedPublications, data);
            }
        }

        public void AddConfirmedItems(IEnumerable<PublicationId> data)
        {
            confirmedItems.AddRange(data);
            ConfirmedItemsCount = (short)confirmedItems.Count;
            // Rewrites the whole blob from the list after the count is set, so count and blob stay
            // in step.
            SaveConfirmed();
        }

        public PublicationId[] GetConfirmedItems()
        {
            // The array is sized from the stored count, and each item takes the next 16 bytes of
            // the blob: document id, then version.
            PublicationId[] retval = new PublicationId[ConfirmedItemsCount];
            if (ConfirmedItemsCount == 0) { return retval; }

            using (MemoryStream ms = new MemoryStream(ConfirmedItems))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    for (int i = 0; i < ConfirmedItemsCount; i++)
                    {
                        retval[i] = new PublicationId
                        {
                            DocumentId = br.ReadInt64(),
                            Version = br.ReadInt64()
                        };
                    }
                }
            }
            return retval;
        }

        private void SaveConfirmed()
        {
            if (confirmedItems.Count == 0)
            {
                ConfirmedItems = new byte[] { };
            }
            // Starts with 16 bytes of capacity per item, matching the two Int64 writes below.
            using (MemoryStream ms = new MemoryStream(confirmedItems.Count * 16))
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (var item in confirmedItems)
                    {
                        bw.Write(item.DocumentId);
                        bw.Write(item.Version);
                    }
                    bw.Flush();
                    // Taken after Flush so that all buffered bytes are in the stream.
                    ConfirmedItems = ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Raw blob behind GetConfirmedItems, stored under the ConfirmedPublications key.
        /// </summary>
        private byte[] ConfirmedItems
        {
            get
            {
                return GetItem((ushort)Fields.ConfirmedPublications);
            }
            set
            {
                PutItem((ushort)Fields.ConfirmedPublications, value);
            }
        }

    }
}
