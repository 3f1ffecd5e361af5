/*
 * Wraps a failure to open a device file and puts the path in the message; the path must be
 * non-blank and the cause non-null.
 */
using System;

namespace Ralmetra.Kindle.UsbCommon.Exceptions
{
  public class MtpOpenFileException : Exception
  {
    public MtpOpenFileException(string filePath, Exception e)
      : base($"Cannot open file in path {filePath}", e)
    {
      if (string.IsNullOrWhiteSpace(filePath))
      {
        throw new ArgumentNullException("filePath");
      }

      if (e == null)
      {
        throw new ArgumentNullException("e");
      }
    }
  }
}
