/*
 * Exposes one operation that removes every sample.
 */
namespace Ralmetra.Mobile.Domain.Samples
{
    public interface ISampleRemoveWorkflow
    {
        void RemoveAllSamples();
    }
}
