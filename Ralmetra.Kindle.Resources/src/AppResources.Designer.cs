namespace Ralmetra.Kindle.Resources {
    using System;
    using System.Reflection;
    
    
    /// <summary>
    ///   Klasa zasobu wyszukująca ciągi z lokalizacji etc.
    /// </summary>
    public class AppResources {

        private static System.Globalization.CultureInfo _resourceCulture;

        public static System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceManager.Value;
            }
        }
        
        public static System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            set {
                _resourceCulture = value;
            }
        }

        public static string ItemDownloadError {
            get {
                return GetString("ItemDownloadError");
            }
        }
        
        public static string RalmetraKindleAppName {
            get {
                return GetString("RalmetraKindleAppName");
            }
        }
        
        public static string Version {
            get {
                return GetString("Version");
            }
        }
        
        private static string GetString(string name) {
	        return ResourceManager.GetString(name, _resourceCulture);
        }

        private static global::System.Lazy<global::System.Resources.ResourceManager> _resourceManager = new global::System.Lazy<global::System.Resources.ResourceManager>(() => new global::System.Resources.ResourceManager("Ralmetra.Kindle.Resources.AppResources", typeof(AppResources).GetTypeInfo().Assembly));
    }
}
