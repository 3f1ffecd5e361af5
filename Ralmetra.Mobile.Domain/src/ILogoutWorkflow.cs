/*
 * Exposes one parameterless operation for logging the user out.
 */
namespace Ralmetra.Mobile.Domain
{
    public interface ILogoutWorkflow
    {
        void Logout();
    }
}
