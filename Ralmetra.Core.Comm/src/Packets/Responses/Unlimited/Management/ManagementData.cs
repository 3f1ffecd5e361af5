/*
 * Defines the ushort keys for fields in Unlimited.Management responses, and int enums for
 * transaction status, recycle request outcome and text attribute. The keys start at 1024 and run
 * without gaps to 1061, so they never share a number with the catalogue keys, which stop at 84
 * apart from 9999.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {
    public enum ManagementData : ushort {
        PROMO_IMAGE = 1024,
        PROMO_TEXT_BOLD = 1025,
        PROMO_TEXT = 1026,
        ADDITIONAL_TEXT = 1027,
        TRIAL_DAYS = 1028,
        TRIAL_PERIOD_ID = 1029,
        REGULAR_PERIOD_ID = 1030,
        PACKET_NAME = 1031,
        CURRENCY_SYMBOL = 1032,
        CURRENCY_SYMBOL_BEFORE_AMMOUNT = 1033,
        MONTH_FEE = 1034,
        ACTIVATION_FEE = 1035,
        ACTIVATION_FEE_REQUIRED = 1036,
        MONTH_LENGTH = 1037,
        PACKET_LIST = 1038,
        SMARTPHONE_COUNT = 1039,
        TABLET_COUNT = 1040,
        TRAN_GUID = 1041,
        TRAN_STATUS = 1042,
        REDIRECT_URL = 1043,
        STATE_DATA = 1044,
        PACKET_ID = 1045,
        RECYCLES_LEFT = 1046,
        RECYCLE_STATUS = 1047,
        PROMO_IMAGE_URL = 1048,
        PROMO_IMAGE_WIDTH = 1049,
        PROMO_IMAGE_HEIGHT = 1050,
        EINK_COUNT = 1051,
        WIN8_COUNT = 1052,
        PROMO_IMAGE_TARGET_SYN_ID = 1053,
        PROMO_IMAGE_TARGET_URL = 1054,
        BANNER_IMAGE_LIST = 1055,
        HIGHLIGHTED_PACKET_BACKGROUND = 1056,
        PACKET_ROWS = 1057,
        PACKET_ROW_NOTE = 1058,
        PACKET_ROW_FRAG = 1059,
        PACKET_ROW_FRAG_TEXT = 1060,
        PACKET_ROW_FRAG_ATTR = 1061,
    }
    /// <summary>
    /// UNKNOWN is 0, which is also the value a field of this type holds before anything is assigned
    /// to it.
    /// </summary>
    public enum ManagementTransactionStatus : int {
        UNKNOWN = 0,
        COMPLETED = 1,
        EXTERNAL_REDIRECT_REQUIRED = 2,
    }
    /// <summary>
    /// OK is 0 and each failure has its own code from 1 to 11, so a success check needs to compare
    /// only with OK.
    /// </summary>
    public enum RecycleRequestOutcome : int {
        OK = 0,
        NoRecycleAttemptsLeft = 1,
        DeviceNotFound = 2,
        DeviceRegisteredWithOtherUser = 3,
        DeviceIsAlreadyUnlimited = 4,
        UserHasNoUnlimited = 5,
        InvalidUnlimitedState = 6,
        RecycleNotAllowedInTrial = 7,
        RecycleNotNeeded = 8,
        NoVictimFound = 9,
        GeneralError = 10,
        ModelNotSupported = 11,
    }
    /// <summary>
    /// Values run from 0 to 3, with Normal at 0 as the default.
    /// </summary>
    public enum TextAttribute : int {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Strike = 3,
    }
}
