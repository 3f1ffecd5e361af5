/*
 * Filter whose argument is a FilterCombination of nested filters, so its length and encoding come
 * from the combination rather than from len. Reading goes through the base constructor, which
 * decodes the COMBINED argument with FilterCombination.fromStream and stores it through the
 * overridden setter.
 */
using System;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public class CombinedFilter : AbstractQueryFilter
    {
        private FilterCombination filters = new FilterCombination();
        public override object Argument
        {
            get
            {
                return filters;
            }
            set
            {
                // This setter skips the base len update, and casting a value that is not a
                // FilterCombination throws InvalidCastException.
                this.filters = (FilterCombination)value;
            }
        }

        public override ushort Length
        {
            // Length is computed on each read from the combination's current size, so assigning it
            // throws.
            get { return (ushort)filters.Length; }
            set { throw new NotImplementedException("This operation is not permitted on CombinedFilter object"); }
        }

        public FilterCombination Filters { get { return filters; } }

        protected override FilterClass ClassID => FilterClass.COMBINED;

        public CombinedFilter()
        {
            Type = (short)FilterTypes.COMBINED;
        }

        internal CombinedFilter(System.IO.BinaryReader raw) : base(raw)
        {

        }

        protected override byte[] argumentToByteArray()
        {
            return filters.toByteArray();
        }
    }
}
