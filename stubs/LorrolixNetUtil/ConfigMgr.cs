// Stand-in for ConfigMgr of the maker's utility library LorrolixNetUtil, which no registry
// serves: only the member that the program calls.
using System.Configuration;

namespace LorrolixNetUtil
{
    /// <summary>
    /// Reads settings from the appSettings of the program's configuration file.
    /// </summary>
    public static class ConfigMgr
    {
        /// <summary>
        /// Returns the setting's value; throws, naming the key, when it is missing or empty.
        /// </summary>
        public static string GetRequiredString(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value))
            {
                throw new ConfigurationErrorsException("Required setting missing: " + key);
            }

            return value;
        }
    }
}
