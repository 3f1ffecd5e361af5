
/*
 * Base for configuration objects, each of which must implement an internal save.
 */
namespace Ralmetra.Reader.Db.Configuration
{
    public abstract class ConfigurationObject
    {
        internal abstract void save();
    }
}
