/*
 * Exception that carries an HTTP status code. Integer codes are cast straight to HttpStatusCode,
 * so a number with no named member is still kept as its value.
 */
using System;
using System.Net;

namespace Ralmetra.Core.Comm.Exceptions
{
    /// <summary>
    /// Rzucany gdy serwer zwróci HTTP != 200
    /// </summary>
    public class HttpException : Exception
    {
        public HttpStatusCode Status { get; protected set; }

        /// <summary>
        /// No message is passed to the base class, so Message falls back to the default text from
        /// Exception.
        /// </summary>
        public HttpException(int code) { Status = (HttpStatusCode)code; }

        public HttpException(int code, string message) : base(message) { Status = (HttpStatusCode)code; }

        public HttpException(HttpStatusCode code) {Status=code; }

        public HttpException(HttpStatusCode code, string message)
            : base(message)
        {
            Status = code;
        }

    }

}
