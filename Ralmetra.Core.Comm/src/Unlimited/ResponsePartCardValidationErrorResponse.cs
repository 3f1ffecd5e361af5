/*
 * Declares an internal card type enum that only this assembly can use, with Unknown at 0, and
 * public card validation error codes from 0 to 7.
 */
namespace Ralmetra.Core.Comm.Unlimited {
    internal enum CardType {
        Unknown = 0,

        MasterCard = 1,

        VISA = 2,

        Maestro = 3,
    }

    public enum CardValidationError {
        EMPTY_CARD_CODE = 0,

        EMPTY_CARD_NUMBER = 1,

        EMPTY_OWNER = 2,

        MONTH_OUT_OF_RANGE = 3,

        NEGATIVE_YEAR = 4,

        EXPIRED_CARD = 5,

        INVALID_NUMBER_CHECKSUM = 6,

        UNKNOWN_CARD_TYPE = 7,
    }
}
