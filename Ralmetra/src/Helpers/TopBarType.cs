/*
 * Five byte-backed top bar states numbered one to five; zero matches none.
 */
namespace Ralmetra.Helpers
{
    public enum TopBarType : byte
    {
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5
    }
}
