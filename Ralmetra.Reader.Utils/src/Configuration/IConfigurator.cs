/*
 * Declares one parameterless Configure step for implementers to run.
 */
namespace Ralmetra.Reader.Utils.Configuration
{
    public interface IConfigurator
    {
        void Configure();
    }
}
