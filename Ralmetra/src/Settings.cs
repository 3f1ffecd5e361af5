using System;
using Microsoft.Maui.Storage;

namespace Ralmetra
{
    /// <summary>
    /// The app's stored key-value settings in the platform's preferences (Android's shared
    /// preferences): the default store, or the named store of a preferencesName.
    /// </summary>
    public class Settings : ISettings
    {
        private static readonly Lazy<Settings> LazyInstance = new Lazy<Settings>(() => new Settings(Preferences.Default));

        private readonly IPreferences _preferences;

        public static ISettings Instance => LazyInstance.Value;

        public Settings(IPreferences preferences)
        {
            _preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
        }

        public bool GetValueOrDefault(string key, bool defaultValue) => _preferences.Get(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue) => _preferences.Get(key, defaultValue);

        public string GetValueOrDefault(string key, string defaultValue) => _preferences.Get(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue, string preferencesName) => _preferences.Get(key, defaultValue, preferencesName);

        public string GetValueOrDefault(string key, string defaultValue, string preferencesName) => _preferences.Get(key, defaultValue, preferencesName);

        public long GetValueOrDefault(string key, long defaultValue, string preferencesName) => _preferences.Get(key, defaultValue, preferencesName);

        public void AddOrUpdateValue(string key, bool value) => _preferences.Set(key, value);

        public void AddOrUpdateValue(string key, int value) => _preferences.Set(key, value);

        public void AddOrUpdateValue(string key, string value) => _preferences.Set(key, value);

        public void AddOrUpdateValue(string key, int value, string preferencesName) => _preferences.Set(key, value, preferencesName);

        public void AddOrUpdateValue(string key, string value, string preferencesName) => _preferences.Set(key, value, preferencesName);

        public void AddOrUpdateValue(string key, long value, string preferencesName) => _preferences.Set(key, value, preferencesName);

        public void Remove(string key) => _preferences.Remove(key);

        public void Remove(string key, string preferencesName) => _preferences.Remove(key, preferencesName);
    }
}
