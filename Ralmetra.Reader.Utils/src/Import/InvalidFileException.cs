/*
 * Signals a file that is not valid content of the expected type, keeping that type and the inner
 * cause, with the message "Not a valid {type} file".
 */
using Ralmetra.Reader.Db.Documents;
using System;

namespace Ralmetra.Reader.Utils.Import
{
    public class InvalidFileException : Exception
    {
        /// <summary>
        /// File type declared on exception construction
        /// </summary>
        public ContentType ExpectedFileType { get; private set; }

        internal InvalidFileException(
            ContentType type, Exception inner)
            : base(string.Format("Not a valid {0} file", type), inner)
        {
            this.ExpectedFileType = type;
        }
    }
}
