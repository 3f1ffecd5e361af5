/*
 * Seven byte-backed states numbered from one, so the default zero matches none.
 */
namespace Ralmetra.Helpers
{
    public enum AbonamentViewType : byte
    {
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5,
        State6 = 6,
        State7 = 7
    }
}
