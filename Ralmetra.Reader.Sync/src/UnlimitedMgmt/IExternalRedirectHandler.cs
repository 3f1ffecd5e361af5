/*
 * Handles redirect URLs of two kinds; one returns a string, the other a success flag.
 */
namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
    public interface IExternalRedirectHandler
    {
        string HandlePaypalRedirect(string url);
        bool HandlePayuRedirect(string url);
    }
}
