/*
 * Reports why exporting positions failed, as an ExportErrorCode plus an exception stored by the
 * ApplicationError base. The three factories each attach an exception, so their errors always
 * carry one. Equality and hashing still depend only on the code.
 */
using Ralmetra.Core.Comm.Exceptions;
using System;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class PositionExportError : ApplicationError
    {
        public enum ExportErrorCode
        {
            ServerMismatchError,
            ProtocolError,
            GeneralError
        }

        public static PositionExportError ServerMismatch(string message)
        {
            // Wraps the text in a plain Exception so the mismatch travels through the same base
            // exception slot as the other codes.
            return new PositionExportError(ExportErrorCode.ServerMismatchError, new Exception(message));
        }

        public static PositionExportError ProtocolError(ProtocolException exception)
        {
            return new PositionExportError(ExportErrorCode.ProtocolError, exception);
        }

        public static PositionExportError GeneralError(Exception exception)
        {
            return new PositionExportError(ExportErrorCode.GeneralError, exception);
        }

        public ExportErrorCode ErrorCode { get; }

        private PositionExportError(ExportErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private PositionExportError(ExportErrorCode code)
        {
            this.ErrorCode = code;
        }

        protected bool Equals(PositionExportError other)
        {
            // Exceptions are ignored: two ServerMismatch errors with different messages are equal.
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((PositionExportError) obj);
        }

        public override int GetHashCode()
        {
            // Ordinal of the code, e.g. GeneralError gives 2.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(PositionExportError x, PositionExportError y)
        {
            // Null-safe through object.Equals: both null is true, one null is false.
            return Equals(x, y);
        }

        public static bool operator !=(PositionExportError x, PositionExportError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            // Appends the code to the base text, e.g. ending in ", ErrorCode: ProtocolError".
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
