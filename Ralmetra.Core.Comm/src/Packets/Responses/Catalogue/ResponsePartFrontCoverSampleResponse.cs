/*
 * Names the buy status OK, extra point income reasons numbered from 2, and three user ranks 0 to
 * 2.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    public enum BuyStatus : int {
        OK = 0,
    }
    public enum ExtraPointIncome : byte {
        BUY_FIRST_BOOK = 2,
        BUY_FIRST_PAYED_BOOK = 3,
        BUY_FIRST_FROM_DEVICE = 4,
    }
    public enum UserRank : byte {
        DEFAULT = 0,
        REGULAR_READER = 1,
        BOOKWORM = 2,
    }
}
