using System;
using Ralmetra.Core.Comm.Exceptions;
using Optional;

namespace Ralmetra.Kindle.Sync.Errors
{
    /// <summary>
    /// Base of the Kindle errors: the exception behind the error, if any.
    /// </summary>
    public class KindleApplicationError
    {
        protected KindleApplicationError(Exception exception) => Exception = exception.SomeNotNull();

        protected KindleApplicationError() => Exception = Option.None<Exception>();

        public Option<Exception> Exception { get; }

        public Option<ProtocolException> ProtocolException =>
            Exception.FlatMap(e => e is ProtocolException exception
                ? exception.Some()
                : Option.None<ProtocolException>());

        public bool IsProtocolError => ProtocolException.HasValue;

        public bool IsGeneralError => Exception.HasValue;

        public override string ToString() => $"{nameof(Exception)}: {Exception}";
    }
}
