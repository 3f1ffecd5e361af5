/*
 * Ordered list of filters joined by a combination mode (OR unless set), serialised as a mode byte,
 * a 16-bit count and each filter's own bytes in turn. len keeps a running total of member
 * TotalLength values, so Length can report the encoded size without encoding. fromStream mirrors
 * toByteArray and reads each member through AbstractQueryFilter.readFilter, so combinations can
 * nest.
 */
using Ralmetra.Core.Comm.Data.Exceptions;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public class FilterCombination
    {
        private FilterCombinationMode mode = FilterCombinationMode.OR;
        private List<AbstractQueryFilter> filters = new List<AbstractQueryFilter>();
        /// <summary>
        /// Holds each member's TotalLength as it was when the member was added or removed; later
        /// changes to a member's argument are not counted again.
        /// </summary>
        private int len = 0;
        public FilterCombinationMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }
        public AbstractQueryFilter[] Filters
        {
            get { return filters.ToArray(); }
        }
        public AbstractQueryFilter this[int idx]
        {
            get
            {
                return filters[idx];
            }
        }

        public int Length
        {
            // Adds 1 mode byte and 2 count bytes, so two filters with long arguments (13 bytes
            // each) give 26 + 3 = 29.
            get { return len + 1 + 2; }
        }
        public void add(AbstractQueryFilter f)
        {
            filters.Add(f);
            len += f.TotalLength;
        }
        /// <summary>
        /// len shrinks only when the filter was found; List.Remove uses Equals and removes the
        /// first matching entry.
        /// </summary>
        public void del(AbstractQueryFilter f)
        {
            if (filters.Remove(f))
                len -= f.TotalLength;
        }

        public void clear()
        {
            filters.Clear();
            len = 0;
        }
        internal byte[] toByteArray()
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            int count = filters.Count;
            writer.Write((byte)mode);
            // The count is written as a 16-bit short.
            writer.Write((short)count);
            for (int i = 0; i < count; i++)
            {
                byte[] filter = filters[i].toByteArray();
                output.Write(filter, 0, filter.Length);
            }
            return output.ToArray();
        }

        internal static FilterCombination fromStream(BinaryReader reader)
        {
            FilterCombination ret = new FilterCombination();
            byte mode = reader.ReadByte();
            try
            {
                ret.Mode = (FilterCombinationMode)mode;
            }
            catch
            {
                throw new InvalidFilterTypeException("Unknown mode for combined filter: " + mode.ToString());
            }
            short count = reader.ReadInt16();
            // A zero or negative count reads no members.
            for (int i = 0; i < count; i++)
            {
                ret.add(AbstractQueryFilter.readFilter(reader));
            }
            return ret;
        }
    }
}
