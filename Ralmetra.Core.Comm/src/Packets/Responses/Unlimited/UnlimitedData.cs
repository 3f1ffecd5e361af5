/*
 * Defines the int keys for fields in unlimited responses and the int codes for unlimited errors.
 * Both enums give some values several names. An alias is declared by assigning an earlier member,
 * so it adds a name but not a number.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited {
    public enum UnlimitedData : int {
        STATE = 0,
        STATE_EXPIRATION_DATE = 1,
        TILL_STATE_EXPIRATION_SECONDS = 2,
        SERVER_MESSAGE = 3,
        SERVER_TIMESTAMP = 4,
        ERROR_ID = 5,
        DEVICE_ID = 6,
        SESSION_ID = 7,
        PACKET_NAME = 8,
        TOKEN = 9,
        USER_ID = 10,
        USER_LOGIN = 11,
        TRANSFER_METHOD = 12,
        RECYCLES_LEFT = 13,
        MAX_SMARTPHONE_COUNT = 14,
        MAX_TABLET_COUNT = 15,
        MAX_EINK_COUNT = 16,
        MAX_WIN8_COUNT = 17,
        MAIN_DOMAIN = 18,
        EXTERNAL_ACCOUNTS = 19,
        RALMETRA_USER_NAME = 20,
        IS_ACTIVATING = 21,
        SEQUENCE_NUMBER = 22,
        WORDS_LEFT = 23,
        WORDS_INIT_LIMIT = 24,
        WORDS_REFILL_COUNT = 25,
        WORDS_REFILL_PRICE = 26,
        TOTAL_DEVICE_COUNT = 27,
        CAN_AUTO_PURCHASE_WORDS = 28,
        INCLUDES_AUDIO = 29,
        /// <summary>
        /// REVOKED_BOOKS keeps its number 30, but any use of it raises a compiler warning.
        /// </summary>
        [System.ObsoleteAttribute()]
        REVOKED_BOOKS = 30,
        INCLUDES_SINGLE_AUDIO = 31,
        MAX_KINDLE_COUNT = 32,
        MAX_DOWNLOADS = 33,
        DOWNLOADS_LEFT = 34,
        IS_LIBRARY = 35,
        BRAND = 36,
        IS_IN_LAST_AGREEMENT_PERIOD = 37,
        ACCOUNT_IMAGE_URL = 38,
        USER_REFERRAL_URL = 39,
        BRAND_COLLECTION_ID = 40,
        NEED_TO_FETCH_BOOKS_TO_DELETE = 41,

        /// <summary>
        /// MAX_DOWNLOAD_COUNT equals 33 and WORDS_REFILL_LIMIT equals 24, so ToString on either
        /// value may print either of its names.
        /// </summary>
        MAX_DOWNLOAD_COUNT = MAX_DOWNLOADS,
        WORDS_REFILL_LIMIT = WORDS_INIT_LIMIT,
    }
    public enum UnlimitedError : int {
        OK = 0,
        TRIAL = 1,
        DEVICE_COUNT = 2,
        WORD_LIMIT_REACHED = 3,
        DEVICE_BLOCKED = 4,
        MODEL_NOT_SUPPORTED = 5,
        AwaitingPayment = 6,
        // Spelling the reader DB (Ralmetra.Reader.Db) uses.
        None = OK,
        // Spellings the Kindle desktop program (Ralmetra.Kindle.Common, Ralmetra.Kindle.Sync) uses.
        Ok = OK,
        NoError = OK,
        /// <summary>
        /// Five names share the value 2: DEVICE_COUNT, DailyActionLimit, DeviceLimitReached,
        /// MaxEinksReached and InvalidDeviceId. A value of 2 equals all of them at once, and a
        /// switch cannot list two of them as separate cases.
        /// </summary>
        DailyActionLimit = DEVICE_COUNT,
        // Spelling the mobile app's open workflow (Ralmetra.Mobile.Domain) uses.
        DeviceLimitReached = DEVICE_COUNT,
        // An error the current server does not name.
        Unknown = -1,
        // Spellings the older app's screens (Ralmetra) use for the device limit.
        MaxEinksReached = DEVICE_COUNT,
        InvalidDeviceId = DEVICE_COUNT,
    }
}
