/*
 * Exposes one parameterless Execute step for cleanup before activation.
 */
namespace Ralmetra.Mobile.Domain
{
    public interface IPreactivationCleanupWorkflow
    {
        void Execute();
    }
}
