/*
 * Exception carrying only a caller-supplied message, handed unchanged to the base Exception.
 */
using System;

namespace Ralmetra.Core.API.Exceptions
{
    public class BookAlreadyInLibraryException : Exception
    {
        public BookAlreadyInLibraryException(string message) : base(message)
        {
        }
    }
}
