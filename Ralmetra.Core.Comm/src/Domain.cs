/*
 * Numbers the account domains 0 to 9 and adds mixed-case aliases that share those values, so
 * TalvozoDe and TalvoZo both equal TALVOZO (5).
 */
namespace Ralmetra.Core.Comm
{
    public enum Domain
    {
        DEFAULT = 0,
        PLAY = 1,
        APPLE = 2,
        FB = 3,
        SAMSUNG = 4,
        TALVOZO = 5,
        PLUS = 6,
        MOBILEBOX = 7,
        GOOGLE_PLAY = 8,
        LAST_DUMMY = 9,

        Ralmetra = DEFAULT,
        Play = PLAY,
        Samsung = SAMSUNG,
        TalvozoDe = TALVOZO,
        TalvoZo = TALVOZO,
        UnlimitedGPlay = GOOGLE_PLAY,
        Apple = APPLE,
        Plus = PLUS
    }
}
