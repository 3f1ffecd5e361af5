/*
 * Plugin query filter that accepts the shared filter types plus FILENAME and PLUGIN_TYPE. Each
 * override calls the base first and falls back to the plugin codes only when the base throws
 * InvalidFilterTypeException, rethrowing it for codes that neither knows. Because the base runs
 * first, a plugin code with the same value as a shared code gets the shared handling.
 */
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Exceptions;

namespace Ralmetra.Core.Comm.Data.Filters
{
    public class PluginListFilter : AbstractQueryFilter
    {
        protected override FilterClass ClassID => FilterClass.PLUGIN;

        public PluginListFilter() { }

        internal PluginListFilter(System.IO.BinaryReader raw) : base(raw) { }
        /// <summary>
        /// Runs only for codes the base rejects: FILENAME needs a string argument and PLUGIN_TYPE
        /// needs an int.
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
                    case (int)PluginFilterTypes.FILENAME:
                        if (!(Argument is string))
                            throw new InvalidFilterArgumentException("Expected string argument");
                        break;
                    case (int)PluginFilterTypes.PLUGIN_TYPE:
                        if (!(Argument is int))
                            throw new InvalidFilterArgumentException("Expected int argument");
                        break;
                    default:
                        throw e;
                }
            }
        }
        /// <summary>
        /// Allows FILENAME and PLUGIN_TYPE in addition to the base codes; any other code rethrows
        /// the base exception.
        /// </summary>
        protected override void validateType(short type)
        {
            try
            {
                base.validateType(type);
            }
            catch (InvalidFilterTypeException e)
            {
                if (type != (short)PluginFilterTypes.FILENAME && 
                    type != (short)PluginFilterTypes.PLUGIN_TYPE
                    )
                    throw e;
            }
        }
        /// <summary>
        /// FILENAME reads len bytes and decodes them as UTF-16 text, while PLUGIN_TYPE reads a
        /// 4-byte int whatever len is.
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
                    case (int)PluginFilterTypes.FILENAME:
                        byte [] dataString = reader.ReadBytes(len);
                        return System.Text.Encoding.Unicode.GetString(dataString, 0, dataString.Length);
                    case (int)PluginFilterTypes.PLUGIN_TYPE:
                        return reader.ReadInt32();

                    default:
                        throw e;
                }
            }
        }

    }
}
