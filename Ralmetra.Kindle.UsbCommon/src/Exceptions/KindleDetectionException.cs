/*
 * Exception for a failed Kindle detection; the message constructor rejects a null, empty or
 * whitespace message with ArgumentNullException.
 */
using System;

namespace Ralmetra.Kindle.UsbCommon.Exceptions
{
  public class KindleDetectionException : Exception
  {
    public KindleDetectionException(string message)
      : base(message)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }
    }

    public KindleDetectionException(Exception inner)
      : base("Cannot detect Kindle", inner)
    {
    }
  }
}
