/*
 * Key-value settings with typed reads that fall back to a given default, typed writes that add or
 * replace a value, and removal by key. The overloads with preferencesName name a separate store,
 * while the others take no store name. Not every type has both forms.
 */
namespace Ralmetra
{
    public interface ISettings
    {
        /// <summary>
        /// bool values exist only in overloads without a preferencesName.
        /// </summary>
        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        string GetValueOrDefault(string key, string defaultValue);

        int GetValueOrDefault(string key, int defaultValue, string preferencesName);

        string GetValueOrDefault(string key, string defaultValue, string preferencesName);

        /// <summary>
        /// long values exist only in overloads with a preferencesName.
        /// </summary>
        long GetValueOrDefault(string key, long defaultValue, string preferencesName);

        void AddOrUpdateValue(string key, bool value);

        void AddOrUpdateValue(string key, int value);

        void AddOrUpdateValue(string key, string value);

        void AddOrUpdateValue(string key, int value, string preferencesName);
        
        void AddOrUpdateValue(string key, string value, string preferencesName);

        void AddOrUpdateValue(string key, long value, string preferencesName);

        void Remove(string key);

        void Remove(string key, string preferencesName);
    }
}
