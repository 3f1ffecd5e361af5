/*
 * Declares one parameterless platform action, WriteToSupport, that returns nothing.
 */
namespace Ralmetra.Mobile.Platform
{
    public interface IExternalEmailService
    {
        void WriteToSupport();
    }
}
