/*
 * Filter carrying an OptionsData argument and accepting only the OPTIONS type code. When reading,
 * the base decoder must return the argument as a byte array, which is then parsed into
 * OptionsData. When writing, the map is encoded and len is updated in the same step, so
 * toByteArray writes the matching length.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Exceptions;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public class OptionsFilter : AbstractQueryFilter
    {
        protected override FilterClass ClassID => FilterClass.OPTIONS;

        public OptionsData Options { get { return (OptionsData)Argument; } }

        public OptionsFilter()
        {
            Argument = new OptionsData();
            // Argument is set before Type, and validateType here accepts only OPTIONS.
            Type = (short)FilterTypes.OPTIONS;
        }

        internal OptionsFilter(BinaryReader raw) : base(raw)
        {
        }

        protected override void validateArg()
        {
            if (type != (int)FilterTypes.OPTIONS)
                throw new  InvalidFilterTypeException("expected options, got " + ((FilterTypes)type).ToString());
        }

        protected override void validateType(short type)
        {
            if (type != (int)FilterTypes.OPTIONS)
                throw new InvalidFilterTypeException("expected options, got " + ((FilterTypes)type).ToString());
        }

        protected override object argumentFromStream(BinaryReader reader)
        {
            // Casts the base result to byte[], which throws if the base decoder returns anything
            // else for this type code.
            return new OptionsData(new BinaryReader(new MemoryStream((byte[])base.argumentFromStream(reader))));
        }

        protected override byte[] argumentToByteArray()
        {
            var ret = Options.ToByteArray();
            len = (ushort)ret.Length;
            return ret;
        }
    }
}
