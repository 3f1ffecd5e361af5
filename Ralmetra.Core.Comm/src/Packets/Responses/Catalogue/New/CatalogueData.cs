/*
 * Defines the numeric keys that name fields in catalogue responses as a ushort enum, plus two
 * small int enums for Tts result states and retail payment methods. The field keys run without
 * gaps from 0 to 84, with one more member set far apart at 9999.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New {
    /// <summary>
    /// Every value is written out, so reordering members changes no number. Being ushort, a key
    /// must fit in 0 to 65535, and the next free field key is 85.
    /// </summary>
    public enum CatalogueData : ushort {
        BUY_STATUS = 0,
        /// <summary>
        /// String and value forms are separate keys: the current balance has 1 for its string and 3
        /// for its value.
        /// </summary>
        BALANCE_CURRENT_STRING = 1,
        BALANCE_AFTER_STRING = 2,
        BALANCE_CURRENT_VALUE = 3,
        BALANCE_AFTER_VALUE = 4,
        CURRENCY = 5,
        ACCOUNT_LOYAL = 6,
        ACCOUNT_CURRENT_POINTS = 7,
        ACCOUNT_RANK = 8,
        BUY_POINTS_TO_EARN = 9,
        BUY_POINTS_MAX_USE = 10,
        BUY_POINTS_USE_VALUE = 11,
        BUY_CURRENCY_TO_POINTS_FACTOR = 12,
        BUY_EXTRA_POINT_INCOME = 13,
        ARCHIVE_TOTAL_ISSUES = 14,
        ARCHIVE_ITEMS = 15,
        SYN_ID = 16,
        SYN_NAME = 17,
        SYN_COVER_URL = 18,
        SYN_AUTHOR = 19,
        SYN_DESCRIPTION = 20,
        SYN_PRICE_STRING = 21,
        VERSION = 22,
        TOTAL_ITEMS = 23,
        ITEMS = 24,
        PUBLISH_DATE = 25,
        GENRE_ID = 26,
        COP_NAME = 27,
        PUBLISHER = 28,
        RATING = 29,
        REVIEW_COUNT = 30,
        CATEGORY_ID = 31,
        GENRE_NAME = 32,
        MIN_PRICE_STRING = 33,
        POINTS_TO_EARN = 34,
        IS_ALREADY_BOUGHT = 35,
        FORMAT = 36,
        IS_HYBRID = 37,
        PAGE_COUNT = 38,
        IS_SAMPLE_AVAILABLE = 39,
        SAMPLE_ID = 40,
        SAMPLE_VERSION = 41,
        PAPER_DESCRIPTION = 42,
        PAPER_ISSUE_NAME = 43,
        PAPER_SUBS_LEFT = 44,
        PAPER_TILL_MOST_RECENT = 45,
        PAPER_SBF_DATA = 46,
        SUB_MONTHS = 47,
        SUB_ISSUES = 48,
        SUB_PRICE_STRING = 49,
        SUB_ID = 50,
        SUB_POINTS = 51,
        SUB_MIN_PRICE_STRING = 52,
        UNLIMITED_DETAILS = 53,
        ISSUE_NAME = 54,
        IS_UNLIMITED = 55,
        ADULT_ONLY = 56,
        IS_PURCHASED_IN_UNLIMITED = 57,
        RALMETRA_PAGE_COUNT = 58,
        HAS_LINKED_AUDIO = 59,
        LINKED_AUDIO_SAMPLE = 60,
        LINKED_AUDIO_VOICE = 61,
        SYN_CDN_COVER_URL = 62,
        LINKED_AUDIO_DURATION = 63,
        LINKED_AUDIO_ARTIFICIAL = 64,
        LINKED_AUDIO_PUBLISHER = 65,
        AUDIO_DURATION = 66,
        AUDIO_SAMPLE = 67,
        AUDIO_VOICE = 68,
        TTS_REQUEST_STATUS = 69,
        LINKED_AUDIO_PRICE = 70,
        LINKED_AUDIO_UNL = 71,
        LINKED_AUDIO_ID = 72,
        LINKED_EBOOK_ID = 73,
        LINKED_AUDIO_COVER_URL = 74,
        LINKED_EBOOK_UNL = 75,
        MAX_DISCOUNT_PERCENT = 76,
        LINKED_AUDIO_MAX_DISCOUNT_PERCENT = 77,
        BUY_ADDITIONAL_PAYMENT = 78,
        PRICE_VALUE = 79,
        LINKED_AUDIO_PRICE_VALUE = 80,
        UNL_PAYMENT_AGREEMENT = 81,
        IS_LIBRARY_UNLIMITED = 82,
        IS_FREE_OF_CHARGE = 83,
        LINKED_AUDIO_IN_LIBRARY_UNLIMITED = 84,
        /// <summary>
        /// Last is 9999, far above 84, so it matches no field key, and casting 9999 to
        /// CatalogueData gives Last.
        /// </summary>
        Last = 9999,
    }
    /// <summary>
    /// Only 0 and 1 are named here; casting any other int to this type still compiles and runs but
    /// has no name.
    /// </summary>
    public enum GetTtsResultStatuses : int {
        InProgress = 0,
        ReadyToDownload = 1,
    }
    public enum RetailPaymentMethod : int {
        CreditCard = 0,
        Paypal = 1,
        Sofort = 2,
    }
}
