/*
 * Declares one parameterless logout operation that returns nothing to its callers.
 */
namespace Ralmetra.Kindle.Domain;

public interface IKindleLogoutWorkflow
{
    void Logout();
}
