/*
 * Base of the binary query-filter format, in which each filter is serialised as one class byte, a
 * 16-bit type code, a 16-bit argument length and the argument bytes. readFilter reads the class
 * byte and picks a subclass reading constructor, which calls fromByteArray to read the type, the
 * length and the argument through the virtual argumentFromStream. Subclasses accept extra type
 * codes by catching InvalidFilterTypeException from the base validators. Writing goes through
 * toByteArray, which validates the argument and then writes the fields in the same order. The len
 * field is shared state: it is set while reading or by the Argument setter, and it both sizes
 * string reads and bounds the bytes written.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Exceptions;
using Ralmetra.Core.Comm.Data.ListItems;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public abstract class AbstractQueryFilter
    {

        protected abstract FilterClass ClassID { get; }

        /// <summary>
        /// Parses one filter from the start of the buffer and ignores any bytes after it; disposing
        /// the reader also closes the wrapping MemoryStream.
        /// </summary>
        public static AbstractQueryFilter readFilter(byte[] raw)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(raw)))
            {
                return readFilter(reader);
            }
        }

        /// <summary>
        /// The class byte is consumed here, so each subclass constructor starts reading at the type
        /// code. Any class byte outside the four handled cases throws UnknownFilterClassException,
        /// with that byte value in the message.
        /// </summary>
        public static AbstractQueryFilter readFilter(BinaryReader reader)
        {
            byte classType = reader.ReadByte();
            AbstractQueryFilter ret;
            switch (classType)
            {
                case (byte)FilterClass.COMBINED:
                    ret = new CombinedFilter(reader);
                    break;
                case (byte)FilterClass.DOCUMENT:
                    ret = new DocumentListFilter(reader);
                    break;
                case (byte)FilterClass.PLUGIN:
                    ret = new PluginListFilter(reader);
                    break;
                case (byte)FilterClass.OPTIONS:
                    ret = new OptionsFilter(reader);
                    break;
                default:
                    throw new UnknownFilterClassException("Unknown filter class id = " + classType.ToString());
            }
            return ret;
        }
        /// <summary>
        /// Untyped argument whose expected CLR type depends on the filter type code, for example a
        /// string for CONTAINS or a long for SIZE.
        /// </summary>
        protected object arg;
        protected short type;
        /// <summary>
        /// Byte length of the encoded argument; it is written as the length field, and string and
        /// RAW reads use it to know how many bytes to consume.
        /// </summary>
        protected ushort len;

        public virtual object Argument
        {
            get { return arg; }
            set
            {
                this.arg = value;
                this.len = (ushort)argumentToByteArray().Length;
            }
        }

        public virtual short Type
        {
            get { return type; }
            set
            {
                // Validation runs before the assignment, so a rejected code leaves the previous
                // type in place.
                this.validateType(value);
                type = value;
            }
        }
        public virtual ushort Length
        {
            get
            {
                return len;
            }
            set
            {
                len = value;
            }
        }

        /// <summary>
        /// Full serialised size is the argument length plus 1 class byte, 2 type bytes and 2 length
        /// bytes, so a long argument gives 8 + 5 = 13. FilterCombination sums these values.
        /// </summary>
        public virtual int TotalLength
        {
            get { return Length + 1 + 2 + 2; }
        }

        public AbstractQueryFilter() { }
        /// <summary>
        /// fromByteArray is virtual and is called from the base constructor, so subclass overrides
        /// run before any derived constructor body, though after derived field initialisers.
        /// </summary>
        internal AbstractQueryFilter(BinaryReader raw)
        {
            fromByteArray(raw);
        }


        /// <summary>
        /// Validation comes first, so a missing or mistyped argument throws before anything is
        /// written. After that it writes the class byte, the type as 2 bytes, Length as 2 bytes and
        /// then the first Length bytes of the encoded argument.
        /// </summary>
        public virtual byte[] toByteArray()
        {
            validateArg();
            using (MemoryStream output = new MemoryStream())
            {
                output.WriteByte((byte)ClassID);
                output.Write(BitConverter.GetBytes(type), 0, 2);
                // Encoding happens before Length is read because OptionsFilter's override updates
                // len inside argumentToByteArray; this order lets the written length match the
                // fresh encoding.
                byte[] argument = argumentToByteArray();
                output.Write(BitConverter.GetBytes(Length), 0, 2);
                output.Write(argument, 0, Length);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads the type and checks it with the virtual validateType, so subclass codes are
        /// accepted, then reads the stored length and decodes the argument. Assigning through
        /// Argument then recomputes len from the decoded value.
        /// </summary>
        protected virtual void fromByteArray(BinaryReader reader)
        {
            this.type = reader.ReadInt16();
            validateType(type);
            this.len = reader.ReadUInt16();
            Argument = argumentFromStream(reader);
        }


        /// <summary>
        /// Checks that the argument's runtime type matches the filter type; INT accepts any
        /// non-null argument. Unknown codes raise InvalidFilterTypeException, which subclass
        /// overrides catch so they can check their own codes.
        /// </summary>
        protected virtual void validateArg()
        {
            if (Argument == null)
                throw new InvalidFilterArgumentException("Argument cannot be null");
            switch (type)
            {
                case (int)FilterTypes.CONTAINS:
                case (int)FilterTypes.STARTS_WITH:
                case (int)FilterTypes.SOURCE_PLUGIN:
                case (int)FilterTypes.CONTAINS_ICASE:
                    if (!(Argument is string))
                        throw new InvalidFilterArgumentException("Expected string argument");
                    break;
                case (int)FilterTypes.ADDED:
                case (int)FilterTypes.DATE_PERIOD:
                    if (!(Argument is DateTime))
                        throw new InvalidFilterArgumentException("Expected DateTime argument");
                    break;
                case (int)FilterTypes.GREATER:
                case (int)FilterTypes.LESS:
                case (int)FilterTypes.EQUAL:
                case (int)FilterTypes.SIZE:
                case (int)FilterTypes.ID:
                    if (!(Argument is long))
                        throw new InvalidFilterArgumentException("Expected long argument");
                    break;
                case (int)FilterTypes.COMBINED:
                    if (!(Argument is FilterCombination))
                        throw new InvalidFilterArgumentException("Expected filter argument");
                    break;
                case (int)FilterTypes.INT:
                    break;
                case (int)FilterTypes.BOOL:
                case (int)FilterTypes.INCLUDE_TRASH_DATA:
                    if (!(Argument is bool))
                        throw new InvalidFilterArgumentException("Expected bool argument");
                    break;
                case (int)FilterTypes.DOCUMENT_CONTENT_TYPE:
                    if (!(Argument is DocumentContentType))
                        throw new InvalidFilterArgumentException("Expected DocumentContentType argument");
                    break;
                default:
                    throw new InvalidFilterTypeException("Unknown filter type " + type.ToString());
            }
        }

        /// <summary>
        /// Accepts the shared type codes and raises InvalidFilterTypeException for any other;
        /// subclasses catch that exception to allow extra codes.
        /// </summary>
        protected virtual void validateType(short type)
        {
            switch (type)
            {
                case (short)FilterTypes.EQUAL:
                case (short)FilterTypes.GREATER:
                case (short)FilterTypes.LESS:
                case (short)FilterTypes.CONTAINS:
                case (short)FilterTypes.STARTS_WITH:
                case (short)FilterTypes.ADDED:
                case (short)FilterTypes.SIZE:
                case (short)FilterTypes.COMBINED:
                case (short)FilterTypes.DATE_PERIOD:
                case (short)FilterTypes.SOURCE_PLUGIN:
                case (short)FilterTypes.INT:
                case (short)FilterTypes.INCLUDE_TRASH_DATA:
                case (short)FilterTypes.DOCUMENT_CONTENT_TYPE:
                case (short)FilterTypes.CONTAINS_ICASE:
                case (short)FilterTypes.ID:
                case (short)FilterTypes.BOOL:
                    break;
                default:
                    throw new InvalidFilterTypeException("Unknown filter type " + type.ToString());
            }
        }

        /// <summary>
        /// Chooses the encoding by the argument's runtime type, not by the filter type: a long
        /// gives 8 bytes, a string its UTF-8 bytes, an int 4 bytes, a DateTime its 8-byte Ticks, a
        /// bool 1 byte and a DocumentContentType a 2-byte short. Any other type, including null,
        /// throws.
        /// </summary>
        protected virtual byte[] argumentToByteArray()
        {
            if (Argument is long)
                return BitConverter.GetBytes((long)Argument);
            if (Argument is string)
                return Encoding.UTF8.GetBytes((string)Argument);
            if (Argument is int)
                return BitConverter.GetBytes((int)Argument);
            if (Argument is DateTime)
                return BitConverter.GetBytes(((DateTime)Argument).Ticks);
            if (Argument is bool)
                return BitConverter.GetBytes((bool)Argument);
            if (Argument is DocumentContentType)
                return BitConverter.GetBytes((short)(DocumentContentType)Argument);
            throw new InvalidFilterArgumentException("Invalid filter argument type " + Argument?.ToString());
        }

        /// <summary>
        /// Decodes according to the type code already read. Fixed-size values ignore len, while
        /// strings and RAW consume exactly len bytes.
        /// </summary>
        protected virtual object argumentFromStream(BinaryReader reader)
        {
            switch (type)
            {
                
                case (int)FilterTypes.GREATER:
                case (int)FilterTypes.LESS:
                case (int)FilterTypes.EQUAL:
                case (int)FilterTypes.SIZE:
                case (int)FilterTypes.ID:
                    return reader.ReadInt64();

                case (int)FilterTypes.CONTAINS:
                case (int)FilterTypes.STARTS_WITH:
                case (int)FilterTypes.SOURCE_PLUGIN:
                case (int)FilterTypes.CONTAINS_ICASE:
                    byte [] dataString = reader.ReadBytes(len);
                    return Encoding.UTF8.GetString(dataString, 0, dataString.Length);

                case (int)FilterTypes.ADDED:
                case (int)FilterTypes.DATE_PERIOD:
                    return new DateTime(reader.ReadInt64());

                case (int)FilterTypes.INT:
                    // INT is read as 64-bit when the length field is 8 and as 32-bit otherwise;
                    // for example, len 4 yields an int.
                    if (len == 8)
                        return reader.ReadInt64();
                    return reader.ReadInt32();
                case (int)FilterTypes.INCLUDE_TRASH_DATA:
                case (int)FilterTypes.BOOL:
                    return reader.ReadBoolean();
                case (int)FilterTypes.COMBINED:
                    // Nested filters are read recursively, because FilterCombination.fromStream
                    // calls back into readFilter for each member.
                    return FilterCombination.fromStream(reader);
                case (int)FilterTypes.DOCUMENT_CONTENT_TYPE:
                    return (DocumentContentType)reader.ReadInt16();
                case (int)FilterTypes.RAW:
                    // RAW returns the len bytes without decoding them.
                    return reader.ReadBytes(len);
                default:
                    throw new InvalidFilterTypeException("Unknown filter type " + type.ToString());

            }
        }
    }
}
