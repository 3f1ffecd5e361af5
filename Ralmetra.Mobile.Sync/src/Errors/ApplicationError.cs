/*
 * Wraps an optional exception as an application-level error. The protocol view is derived on
 * demand by type-testing the stored exception, so an instance holding a ProtocolException reports
 * both IsGeneralError and IsProtocolError.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Optional;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class ApplicationError
    {
        protected ApplicationError(Exception exception) => Exception = exception
            .SomeNotNull();

        /// <summary>
        /// Holds no exception, so both IsProtocolError and IsGeneralError are false.
        /// </summary>
        protected ApplicationError() => Exception = Option.None<Exception>();

        public static ApplicationError ProtocolError(ProtocolException exception) => new ApplicationError(exception);

        public static ApplicationError GeneralError(Exception exception) => new ApplicationError(exception);

        public Option<Exception> Exception { get; }

        public Option<ProtocolException> ProtocolException =>
            Exception.FlatMap(e => e is ProtocolException exception
                ? exception.Some()
                : Option.None<ProtocolException>());

        public bool IsProtocolError => ProtocolException.HasValue;

        /// <summary>
        /// True for any held exception, including protocol ones.
        /// </summary>
        public bool IsGeneralError => Exception.HasValue;

        public override string ToString() => $"{nameof(Exception)}: {Exception}";
    }
}
