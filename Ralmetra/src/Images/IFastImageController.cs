/*
 * Controls image handling through parameterless Pause and Resume calls.
 */
namespace Ralmetra.Images
{
    public interface IFastImageController
    {
        void Pause();
        void Resume();
    }
}
