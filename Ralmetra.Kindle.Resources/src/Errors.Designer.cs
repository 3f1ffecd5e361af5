namespace Ralmetra.Kindle.Resources {
    using System;
    using System.Reflection;

    /// <summary>
    ///   Klasa zasobu wyszukująca ciągi z lokalizacji etc.
    /// </summary>
    public class Errors {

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

        public static string ErrorOccured {
            get {
                return GetString("ErrorOccured");
            }
        }
        
        public static string ERR_BETATESTER {
            get {
                return GetString("ERR_BETATESTER");
            }
        }
        
        public static string ERR_DEVICE_BLOCKED {
            get {
                return GetString("ERR_DEVICE_BLOCKED");
            }
        }
        
        public static string ERR_GENERAL_ERROR {
            get {
                return GetString("ERR_GENERAL_ERROR");
            }
        }
        
        public static string ERR_PURCHASED_ITEM_PREPARING {
            get {
                return GetString("ERR_PURCHASED_ITEM_PREPARING");
            }
        }
        
        public static string ERR_SERVER_TOO_BUSY {
            get {
                return GetString("ERR_SERVER_TOO_BUSY");
            }
        }
        
        public static string ERR_WRONG_PASS {
            get {
                return GetString("ERR_WRONG_PASS");
            }
        }
        
        public static string GeneralNetworkError {
            get {
                return GetString("GeneralNetworkError");
            }
        }
        
        public static string ERR_CORE_TOO_OLD {
            get {
                return GetString("ERR_CORE_TOO_OLD");
            }
        }
        
        public static string UnlDeviceLimitReached {
            get {
                return GetString("UnlDeviceLimitReached");
            }
        }
        
        public static string UnlNoDevicesLeft {
            get {
                return GetString("UnlNoDevicesLeft");
            }
        }
        
        public static string IOError {
            get {
                return GetString("IOError");
            }
        }
        
        public static string Recycle_DeviceNotFound {
            get {
                return GetString("Recycle_DeviceNotFound");
            }
        }
        
        public static string Recycle_DeviceRegisteredWithOtherUser {
            get {
                return GetString("Recycle_DeviceRegisteredWithOtherUser");
            }
        }
        
        public static string Recycle_GeneralError {
            get {
                return GetString("Recycle_GeneralError");
            }
        }
        
        public static string Recycle_InvalidUnlimitedState {
            get {
                return GetString("Recycle_InvalidUnlimitedState");
            }
        }
        
        public static string Recycle_NoRecycleAttemptsLeft {
            get {
                return GetString("Recycle_NoRecycleAttemptsLeft");
            }
        }
        
        public static string Recycle_NoVictimFound {
            get {
                return GetString("Recycle_NoVictimFound");
            }
        }
        
        public static string Recycle_RecycleNotAllowedInTrial {
            get {
                return GetString("Recycle_RecycleNotAllowedInTrial");
            }
        }
        
        public static string Recycle_UserHasNoUnlimited {
            get {
                return GetString("Recycle_UserHasNoUnlimited");
            }
        }
        
        public static string SyncError {
            get {
                return GetString("SyncError");
            }
        }
        
        public static string ERR_UNLIMITED_DOWNLOAD_LIMIT_REACHED {
            get {
                return GetString("ERR_UNLIMITED_DOWNLOAD_LIMIT_REACHED");
            }
        }
        
        public static string Recycle_ModelNotSupported {
            get {
                return GetString("Recycle_ModelNotSupported");
            }
        }
        
        public static string UnlModelNotSupported {
            get {
                return GetString("UnlModelNotSupported");
            }
        }
        
        public static string NetworkError {
            get {
                return GetString("NetworkError");
            }
        }
        
        private static string GetString(string name) {
	        return ResourceManager.GetString(name, _resourceCulture);
        }

        private static global::System.Lazy<global::System.Resources.ResourceManager> _resourceManager = new global::System.Lazy<global::System.Resources.ResourceManager>(() => new global::System.Resources.ResourceManager("Ralmetra.Kindle.Resources.Errors", typeof(Errors).GetTypeInfo().Assembly));
    }
}
