/*
 * Gives data access the app's configuration: an activation flag, optional user name and password,
 * and the document folder.
 */
using Optional;

namespace Ralmetra.Kindle.Db.DataAccess
{
    public interface IAppConfigProvider
    {
        bool IsActivated { get; }
        Option<string> Password { get; }
        Option<string> UserName { get; }
        string DocumentFolder { get; }
    }
}
