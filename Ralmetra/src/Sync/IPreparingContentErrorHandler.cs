/*
 * Declares a handler for content-preparation errors, started by a parameterless Init.
 */
namespace Ralmetra.Sync
{
    public interface IPreparingContentErrorHandler 
    {
        void Init();
    }
}
