/*
 * Document query filter that accepts the shared filter types plus document-specific codes. Each
 * override first calls the base method; only when that throws InvalidFilterTypeException does it
 * check the document codes, and it rethrows the original exception for codes it does not know
 * either. Because the base runs first, a document code with the same numeric value as a shared
 * code gets the shared handling.
 */
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Exceptions;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public class DocumentListFilter : AbstractQueryFilter
    {
        protected override FilterClass ClassID => FilterClass.DOCUMENT;

        /// <summary>
        /// Filter type that selects documents by their content type.
        /// </summary>
        public const short Identifier = (short)FilterTypes.DOCUMENT_CONTENT_TYPE;

        public DocumentListFilter() { }

        internal DocumentListFilter(System.IO.BinaryReader raw) : base(raw) { }
        /// <summary>
        /// Runs only for codes the base rejects: FILENAME and SOURCE_PLUGIN need a string argument,
        /// and STATE and TYPE need an int.
        /// </summary>
        protected override void validateArg()
        {
            try
            {
                base.validateArg();
            }
            catch (InvalidFilterTypeException e)
            {
                switch (type)
                {
                    case (int)DocumentFilterTypes.FILENAME:
                    case (int)DocumentFilterTypes.SOURCE_PLUGIN:
                        if (!(Argument is string))
                            throw new InvalidFilterArgumentException("Expected string argument");
                        break;
                    case (int)DocumentFilterTypes.STATE:
                    case (int)DocumentFilterTypes.TYPE:
                        if (!(Argument is int))
                            throw new InvalidFilterArgumentException("Expected int argument");
                        break;
                    default:
                        throw e;
                }
            }
        }
        /// <summary>
        /// Accepts the document codes on top of the base codes; any code the list does not cover
        /// rethrows the exception from the base.
        /// </summary>
        protected override void validateType(short type)
        {
            try
            {
                base.validateType(type);
            }
            catch (InvalidFilterTypeException e)
            {
                if (type != (short)FilterTypes.INCLUDE_TRASH_DATA &&
                    type != (short)DocumentFilterTypes.FILENAME &&
                    type != (short)DocumentFilterTypes.SOURCE_PLUGIN &&
                    type != (short)DocumentFilterTypes.STATE &&
                    type != (short)DocumentFilterTypes.TYPE
                    )
                    throw e;
            }
        }
        /// <summary>
        /// Reached only when the base switch has no case for the code. String codes read len bytes
        /// and decode them as UTF-16 (Encoding.Unicode), while STATE and TYPE read a 4-byte int
        /// whatever len is.
        /// </summary>
        protected override object argumentFromStream(BinaryReader reader)
        {
            try
            {
                return base.argumentFromStream(reader);
            }
            catch (InvalidFilterTypeException e)
            {
                switch (type)
                {
                    case (int)DocumentFilterTypes.FILENAME:
                    case (int)DocumentFilterTypes.SOURCE_PLUGIN:
                        byte [] dataString = reader.ReadBytes(len);
                        return System.Text.Encoding.Unicode.GetString(dataString, 0, dataString.Length);

                    case (int)DocumentFilterTypes.STATE:
                    case (int)DocumentFilterTypes.TYPE:
                        return reader.ReadInt32();
                    default:
                        throw e;
                }
            }
        }
    }
}
