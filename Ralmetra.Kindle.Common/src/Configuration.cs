using System.Configuration;

namespace Ralmetra.Kindle.Common
{
    /// <summary>
    /// The program's settings: the appSettings of its configuration file (Ralmetra.Kindle.dll.config
    /// beside the program).
    /// </summary>
    public static class Configuration
    {
        public static string GetConfigString(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
