/*
 * Log severity as a name paired with a number, so importance is compared numerically: Debug 8,
 * Verbose 10, Warning 100, Error 1000. The four shared instances are built from their names.
 * Equals and GetHashCode use only the number, so any instance with the same value counts as equal
 * under Equals.
 */
using System;

namespace Ralmetra.Core.Utils.Diag
{
    /// <summary>
    /// must be based on number to detirmine what is more important
    /// </summary>
    public class LogLevel
    {
        //The Verbose log level.
        internal static readonly String LEVEL_NAME_VERBOSE = "Verbose";

        //The Warning log level.
        internal static readonly String LEVEL_NAME_WARNING = "Warning";

        //The Error log level.
        internal static readonly String LEVEL_NAME_ERROR = "Error";

        //The Debug log level.
        internal static readonly String LEVEL_NAME_DEBUG = "Debug";


        /// <summary>
        /// The name fields are declared above these instances because static field initializers run
        /// in textual order. The value constants are compile-time constants and need no such order.
        /// </summary>
        public static readonly LogLevel ERROR = new LogLevel(LEVEL_NAME_ERROR);
        public static readonly LogLevel WARN = new LogLevel(LEVEL_NAME_WARNING);
        public static readonly LogLevel VERBOSE = new LogLevel(LEVEL_NAME_VERBOSE);
        public static readonly LogLevel DEBUG = new LogLevel(LEVEL_NAME_DEBUG);

        //The Debug log level value.
        internal const int LEVEL_VAL_DEBUG = 8;

        //The Verbose log level value.
        internal const int LEVEL_VAL_VERBOSE = 10;

        //The Warning log level value.
        internal const int LEVEL_VAL_WARNING = 100;

        //The Error log level value.
        internal const int LEVEL_VAL_ERROR = 1000;
        
        
        internal string name;
        internal int lvl;

        /// <summary>
        /// Unknown or differently cased names throw, for example "warning".
        /// </summary>
        public LogLevel(string name)
        {
            this.name = name;
            this.lvl = valueFromName(this.name);
        }

        /// <summary>
        /// Values other than the four constants throw, for example 50.
        /// </summary>
        public LogLevel(int val)
        {
            this.lvl = val;
            this.name = nameFromValue(val);
        }


        /// <summary>
        /// Stores both parts unchecked, so ("Custom", 50) ranks above Verbose and below Warning.
        /// </summary>
        public LogLevel(string n, int v)
        {
            this.name = n;
            this.lvl = v;
        }


        internal int valueFromName(string name)
        {
            if (name.Equals(LogLevel.LEVEL_NAME_ERROR))
                return LogLevel.LEVEL_VAL_ERROR;
            else if (name.Equals(LogLevel.LEVEL_NAME_VERBOSE))
                return LogLevel.LEVEL_VAL_VERBOSE;
            else if (name.Equals(LogLevel.LEVEL_NAME_WARNING))
                return LogLevel.LEVEL_VAL_WARNING;
            else if (name.Equals(LogLevel.LEVEL_NAME_DEBUG))
                return LogLevel.LEVEL_VAL_DEBUG;
            else
                throw new Exception("Unknown log level " + name);
        }

        internal string nameFromValue(int val)
        {
            if (val == LogLevel.LEVEL_VAL_ERROR)
                return LogLevel.LEVEL_NAME_ERROR;
            else if (val == LogLevel.LEVEL_VAL_WARNING)
                return LogLevel.LEVEL_NAME_WARNING;
            else if (val == LogLevel.LEVEL_VAL_VERBOSE)
                return LogLevel.LEVEL_NAME_VERBOSE;
            else if (val == LogLevel.LEVEL_VAL_DEBUG)
                return LogLevel.LEVEL_NAME_DEBUG;
            else
                throw new Exception("Unknown log level " + val);
        }

        /// <summary>
        /// Any other type falls through to reference equality, which returns false. The == operator
        /// is not overloaded and still compares references.
        /// </summary>
        public override bool Equals(object obj)
        {
 	        if(obj is LogLevel)
                return (obj as LogLevel).lvl == this.lvl;
            return base.Equals(obj);
        }
        public override int  GetHashCode()
        {
 	        return lvl.GetHashCode();
        }
    }
}
