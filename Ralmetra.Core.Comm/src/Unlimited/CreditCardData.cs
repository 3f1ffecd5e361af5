/*
 * Holds the fields of a payment card and validates them in one pass. Validate first normalizes
 * Number to digits through CardValidator. It then throws InvalidCardDataException with a
 * CardValidationError code for the first rule that fails, checking empty fields, the month and
 * year ranges and expiry. Only when StrictValidation is set does it also check the card type and
 * checksum.
 */
namespace Ralmetra.Core.Comm.Unlimited
{
  public class CreditCardData
  {
    #region Properties

    /// <summary>
    /// required, not empty
    /// </summary>
    public string Code
    {
      set;
      get;
    }

    /// <summary>
    /// required, not empty
    /// </summary>
    public string Number
    {
      set;
      get;
    }

    /// <summary>
    /// required, not empty
    /// </summary>
    public string Owner
    {
      set;
      get;
    }

    /// <summary>
    /// required,> 0, <= 12
    /// </summary>
    public int ExpirationMonth
    {
      set;
      get;
    }

    /// <summary>
    /// required,> 0, YYYY format
    /// </summary>
    public int ExpirationYear
    {
      set;
      get;
    }

    /// <summary>
    /// whether full validation should include
    /// rule based on card number and card type, 
    /// these two entries could be incorrect provided by the user in some cases
    /// </summary>
    public bool StrictValidation
    {
      set;
      get;
    }

    #endregion Properties
    #region Class methods

    /// <summary>
    /// should be used before encryption
    /// </summary>
    public void Validate()
    {
      // Normalization runs before the checks and changes Number on this object even when
      // validation then fails. A number made only of separators becomes empty and fails the
      // empty-number check.
      CardValidator validator = new CardValidator(this);

      validator.NormalizeCardNumber();

      if (string.IsNullOrEmpty(Code))
      {
        throw new InvalidCardDataException(CardValidationError.EMPTY_CARD_CODE);
      }

      if (string.IsNullOrEmpty(Number))
      {
        throw new InvalidCardDataException(CardValidationError.EMPTY_CARD_NUMBER);
      }

      if (string.IsNullOrEmpty(Owner))
      {
        throw new InvalidCardDataException(CardValidationError.EMPTY_OWNER);
      }

      if (ExpirationMonth < 0 || ExpirationMonth > 12)
      {
        throw new InvalidCardDataException(
                                           CardValidationError.MONTH_OUT_OF_RANGE);
      }

      if (ExpirationYear < 0)
      {
        throw new InvalidCardDataException(
                                           CardValidationError.NEGATIVE_YEAR);
      }

      // Only the year is compared, against the current local year, so a card whose year is this
      // year or later passes whatever its month.
      if (ExpirationYear < System.DateTime.Now.Year)
      {
        throw new InvalidCardDataException(
                                           CardValidationError.EXPIRED_CARD);
      }

      if (StrictValidation)
      {
        // The type is checked before the checksum, so a number of unknown type reports
        // UNKNOWN_CARD_TYPE even if its checksum is also wrong.
        if (CardType.Unknown == validator.GetCardType())
        {
          throw new InvalidCardDataException(CardValidationError.UNKNOWN_CARD_TYPE);
        }

        if (!validator.IsCardNumberValid())
        {
          throw new InvalidCardDataException(
                                             CardValidationError.INVALID_NUMBER_CHECKSUM);
        }
      }
    }

    #endregion Class methods
  }
}
