using System;

namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// Card data that failed validation, with the reason.
  /// </summary>
  public class InvalidCardDataException : Exception
  {
    public CardValidationError Error { get; private set; }

    public InvalidCardDataException(CardValidationError error) : base("Invalid card data: " + error)
    {
      Error = error;
    }
  }
}
