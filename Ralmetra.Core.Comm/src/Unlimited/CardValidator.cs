/*
 * Checks a card number held in a CreditCardData object. It strips the number to digits in place,
 * computes the Luhn checksum and picks the card type from a table of prefix patterns and lengths.
 * NormalizeCardNumber must run first, because the other two methods read Number as is and assume
 * it is a non-null string of digits.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralmetra.Core.Comm.Unlimited
{
  class CardValidator
  {
    #region Fields

    /// <summary>
    /// The validator works on the caller's object, so normalizing changes that object's Number.
    /// </summary>
    private CreditCardData _data;

    #endregion

    #region Constructors

    internal CardValidator(CreditCardData data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      _data = data;
    }

    #endregion

    #region Class methods

    internal void NormalizeCardNumber()
    {
      if (_data.Number == null)
      {
        _data.Number = string.Empty;
      }

      // eliminate all characters that are non digital
      StringBuilder builder = new StringBuilder();

      string normalizedNumber = _data.Number;

      // For example, "4111-1111 1111 1111" becomes "4111111111111111", and a null number becomes
      // an empty string.
      for (int i = 0; i < normalizedNumber.Length; i++)
      {
        char current = normalizedNumber[i];
        if (Char.IsDigit(current))
        {
          builder.Append(current);
        }
      }

      _data.Number = builder.ToString();
    }

    internal bool IsCardNumberValid()
    {
      // For "18", the 8 adds 8 and the 1 doubles to 2, so the sum is 10 and the number passes. An
      // empty number gives sum 0 and also passes.
      int sum, count;
      sum = 0;

      // apply the rule on all even digits 
      {
        // Starting at the rightmost digit and stepping by two adds every other digit unchanged;
        // subtracting 48 turns the characters '0' to '9' into their values.
        count = _data.Number.Length - 1;
        while (count >= 0)
        {
          sum = sum + _data.Number[count] - 48;

          count = count - 2;
        }
      }

      // apply the rule on all odd digits 
      {
        count = _data.Number.Length - 2;
        while (count >= 0)
        {
          // Each digit is doubled and the digits of the product are summed by repeated % 10 and /
          // 10, so 7 gives 14 and adds 1 + 4 = 5.
          for (int i = (_data.Number[count] - 48) * 2; i > 0; i = i / 10)
          {
            sum = sum + i % 10;
          }

          count = count - 2;
        }
      }

      // if the checksum ends with 0 - card number is valid, otherwise is not valid
      return (sum % 10 == 0);
    }

    internal CardType GetCardType()
    {
      // The first entry whose length equals the number's length and whose pattern matches its
      // start wins. A 16-digit number starting 52 matches the first entry, while a 15-digit number
      // starting with 4 matches none and gives CardType.Unknown.
      foreach (CardTypeInfo cardTypeInfo in _cardTypeInfo)
      {
        if ((_data.Number.Length == cardTypeInfo.Length) && Regex.IsMatch(_data.Number, cardTypeInfo.RegEx))
        {
          return cardTypeInfo.Type;
        }
      }

      return CardType.Unknown;
    }

    #endregion

    #region Sub classes

    private class CardTypeInfo
    {
      public CardTypeInfo(string regEx, int length, CardType type)
      {
        RegEx = regEx;
        Length = length;
        Type = type;
      }

      public string RegEx
      {
        set;
        get;
      }

      public int Length
      {
        set;
        get;
      }

      public CardType Type
      {
        set;
        get;
      }
    }

    #endregion

    #region Static members

    /// <summary>
    /// Patterns are anchored only at the start and each entry matches exactly one length, so a
    /// prefix set is repeated once per allowed length.
    /// </summary>
    private static CardTypeInfo[] _cardTypeInfo = new CardTypeInfo[] 
    {
      // MASTERCARD
      new CardTypeInfo("^(51|52|53|54|55)", 16, CardType.MasterCard), 
      
      // VISA
      new CardTypeInfo("^(4)", 13, CardType.VISA), 
      new CardTypeInfo("^(4)", 16, CardType.VISA), 
      
      // MAESTRO 
      new CardTypeInfo("^(5018|5020|5038)", 12, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 13, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 14, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 15, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 16, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 17, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 18, CardType.Maestro), 
      new CardTypeInfo("^(5018|5020|5038)", 19, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 12, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 13, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 14, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 15, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 16, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 17, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 18, CardType.Maestro), 
      new CardTypeInfo("^(6304|6759|6761|6763)", 19, CardType.Maestro) 
    };

    #endregion
  }
}
