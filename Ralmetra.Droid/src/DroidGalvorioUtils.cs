/*
 * Detects and adjusts for a screen notch on one vendor's devices by reflecting into vendor Java
 * classes. The singleton decides once, at construction, whether the device qualifies, and if so
 * loads the vendor's notch-size utility class. When either step fails, NotchSize is None and
 * HasNotchInScreen is false or None. Notch presence and size are computed on first read and cached
 * in fields. The cutout layout flag and the hide-notch setting apply only below API 28.
 */
using System;
using System.Drawing;
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Views;
using Java.Lang;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Settings = Android.Provider.Settings;
using Object = Java.Lang.Object;
using Exception = System.Exception;

namespace Ralmetra.Droid
{
    using Settings = global::Android.Provider.Settings;
    /// <summary>
    /// https://developer.galvorio.com/consumer/en/doc/50112
    /// </summary>
    class DroidGalvorioUtils
    {
        private const string DisplayNotchStatus = "display_notch_status";
        /// <summary>
        /// Passed as-is to the vendor addHwFlags method.
        /// </summary>
        private const int WindowFlagNotchSupport = 0x00010000;

        /// <summary>
        /// Stays None on unsupported devices or when the class could not be loaded.
        /// </summary>
        private readonly Optional.Option<Class> _hwNotchSizeUtil;
        private readonly bool _isSupportedDevice;

        private Optional.Option<bool> _hasNotchInScreen;
        private Optional.Option<Size> _notchSize;
        
        private static readonly Lazy<DroidGalvorioUtils> LazyInstance = new Lazy<DroidGalvorioUtils>(() => new DroidGalvorioUtils());
        public static DroidGalvorioUtils Instance => LazyInstance.Value;

        private DroidGalvorioUtils()
        {
            // Requires API 26 or later and "galvorio" or "honor" anywhere in the brand or
            // manufacturer, case-insensitive.
            _isSupportedDevice = Build.VERSION.SdkInt >= BuildVersionCodes.O &&
                                 (HasSupportedDeviceSignature(Build.Brand) || HasSupportedDeviceSignature(Build.Manufacturer));

            if (_isSupportedDevice)
            {
                _hwNotchSizeUtil = GetHwNotchSizeUtil();
            }
        }

        /// <summary>
        /// Returns the cached value if present; otherwise calls GetHasNotchInScreen, which stores
        /// its result only after a reflective call returns without throwing.
        /// </summary>
        public Optional.Option<bool> HasNotchInScreen => _hasNotchInScreen.Else(GetHasNotchInScreen);

        public bool IsHideNotchEnabled
        {
            get
            {
                // True only on qualifying devices below API 28; an absent secure setting reads as
                // 0, which means false.
                return _isSupportedDevice && Build.VERSION.SdkInt < BuildVersionCodes.P &&
                       Settings.Secure.GetInt(Application.Context.ContentResolver, DisplayNotchStatus, 0) == 1;
            }
        }

        /// <summary>
        /// Cached only after a successful two-element reply, so failures are retried on each read.
        /// </summary>
        public Optional.Option<Size> NotchSize => _notchSize.Else(GetNotchSize);

        public void SetFullScreenWindowLayoutInDisplayCutout(Window window)
        {
            // Does nothing from API 28 on, on other devices, or when there is no window.
            if (!_isSupportedDevice || Build.VERSION.SdkInt >= BuildVersionCodes.P || window == null) return;

            WindowManagerLayoutParams attrs = window.Attributes;
            try
            {
                // Wraps the window's current layout attributes in the vendor LayoutParamsEx and
                // adds the notch flag to it; any failure, such as the class being absent, is
                // logged and ignored.
                Class layoutParamsExCls = Class.ForName("com.galvorio.android.view.LayoutParamsEx");
                Java.Lang.Reflect.Constructor con = layoutParamsExCls.GetConstructor(Class.FromType(typeof(WindowManagerLayoutParams)));
                Object layoutParamsExObj = con.NewInstance(attrs);
                    
                var method = layoutParamsExCls.GetMethod("addHwFlags", Integer.Type);
                method.Invoke(layoutParamsExObj, WindowFlagNotchSupport);
            }
            catch (Exception ex)
            {
                this.LogDebug($"SetFullScreenWindowLayoutInDisplayCutout exception: {ex}");
            }
        }
        
        private bool HasSupportedDeviceSignature(string buildFieldValue)
        {
            // Matches by substring, so any brand or manufacturer containing either word, in any
            // case, qualifies.
            if (string.IsNullOrEmpty(buildFieldValue)) return false;
            
            return buildFieldValue.Contains("galvorio", StringComparison.OrdinalIgnoreCase) ||
                   buildFieldValue.Contains("honor", StringComparison.OrdinalIgnoreCase);
        }
        
        private Optional.Option<Class> GetHwNotchSizeUtil()
        {
            var utilClass = Optional.Option.None<Class>();
            try
            {
                // Loaded through the application class loader; a missing class is logged and
                // yields None.
                ClassLoader loader = Application.Context.ClassLoader;
                utilClass = loader.LoadClass("com.galvorio.android.util.HwNotchSizeUtil").SomeNotNull();
            }
            catch (Java.Lang.Exception ex)
            {
                this.LogDebug($"GetHwNotchSizeUtil exception: {ex}");
            }

            return utilClass;
        }
        
        private Optional.Option<Size> GetNotchSize()
        {
            Optional.Option<Size> result = Optional.Option.None<Size>();
            if (!_isSupportedDevice) return result;

            _hwNotchSizeUtil.MatchSome(hwNotchSizeUtil =>
            {
                try
                {
                    var method = hwNotchSizeUtil.GetMethod("getNotchSize");
                    // Invoked with the class object itself as the target; a two-value reply
                    // becomes width then height, and any other length leaves the result None.
                    var ret = (int[])method.Invoke(hwNotchSizeUtil);
                    if (ret.Length == 2)
                    {
                        result = Optional.Option.Some(new Size(ret[0], ret[1]));
                        _notchSize = result;
                    }
                }
                catch (Exception ex)
                {
                    this.LogDebug($"GetNotchSize exception: {ex}");
                }
            });
            
            return result;
        }

        private Optional.Option<bool> GetHasNotchInScreen()
        {
            // Unsupported devices report false rather than None, without caching.
            if (!_isSupportedDevice) return Optional.OptionExtensions.Some(false);
            
            Optional.Option<bool> result = Optional.Option.None<bool>();

            _hwNotchSizeUtil.MatchSome(hwNotchSizeUtil =>
            {
                try
                {
                    var method = hwNotchSizeUtil.GetMethod("hasNotchInScreen");
                    var ret = (Java.Lang.Boolean)method.Invoke(hwNotchSizeUtil);

                    var vRet = ret.SomeNotNull();
                    vRet.MatchSome(x =>
                    {
                        result = x.BooleanValue().Some();
                    });

                    // Stored even when the reply was null and the result is still None, so that
                    // case is recomputed on the next read.
                    _hasNotchInScreen = result;
                }
                catch (Exception ex)
                {
                    this.LogDebug($"GetHasNotchInScreen exception: {ex}");
                }
            });
            
            return result;
        }
    }
}
