/*
 * Defines the exceptions for filter handling, with DataException as the shared base. The three
 * subclasses separate a bad argument value, an unrecognised filter type code and an unrecognised
 * filter class byte met while reading.
 */
namespace Ralmetra.Core.Comm.Data.Exceptions
{
    public class DataException : System.Exception
    {
        public DataException()
        { }
        public DataException(string msg) : base(msg)
        { }
    }
    public class InvalidFilterArgumentException : DataException
    {
        public InvalidFilterArgumentException()
        { }
        public InvalidFilterArgumentException(string msg) : base(msg)
        { }
    }

    public class InvalidFilterTypeException : DataException
    {
        public InvalidFilterTypeException()
        { }
        public InvalidFilterTypeException(string msg) : base(msg)
        { }
    }

    public class UnknownFilterClassException : DataException
    {
        public UnknownFilterClassException()
        { }
        public UnknownFilterClassException(string msg) : base(msg)
        { }
    }
}
