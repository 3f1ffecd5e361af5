// Stand-in for Xamarin.Mac's Foundation (macOS): objects, strings, dictionaries, dates, the process,
// bundle, locale and user-defaults values that the Kindle desktop program reads, taken from this
// process and its culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) => Selector = selector;
        public string Selector { get; }
    }

    public class NSObject : IDisposable
    {
        public NSObject()
        {
        }

        protected NSObject(IntPtr handle) => Handle = handle;

        public IntPtr Handle { get; }

        public virtual void AwakeFromNib()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value) => _value = value;

        protected NSString(IntPtr handle) : base(handle) => _value = string.Empty;

        public static explicit operator NSString(string value) => new NSString(value);

        public static explicit operator string(NSString value) => value?._value;

        public override string ToString() => _value;
    }

    public class NSNotification : NSObject
    {
    }

    public class NSDate : NSObject
    {
        private NSDate(DateTime value) => Value = value;

        internal DateTime Value { get; }

        public static explicit operator NSDate(DateTime value) => new NSDate(value);
    }

    public class NSDictionary : NSObject
    {
        internal readonly Dictionary<object, object> Items = new Dictionary<object, object>();

        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
        {
            var dictionary = new NSDictionary();
            for (var i = 0; i < keys.Length; i++)
                dictionary.Items[keys[i]] = objects[i];
            return dictionary;
        }
    }

    public class NSMutableDictionary : NSDictionary
    {
        public void Add(NSObject key, NSObject value) => Items[key] = value;
    }

    public class NSUserDefaults : NSObject
    {
        private readonly Dictionary<object, object> _defaults = new Dictionary<object, object>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public void RegisterDefaults(NSDictionary registrationDictionary)
        {
            foreach (var pair in registrationDictionary.Items)
                _defaults.TryAdd(pair.Key, pair.Value);
        }
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;
    }

    /// <summary>The running process: the host's operating system and version.</summary>
    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

        public NSOperatingSystemVersion OperatingSystemVersion
        {
            get
            {
                var version = Environment.OSVersion.Version;
                return new NSOperatingSystemVersion { Major = version.Major, Minor = Math.Max(0, version.Minor), PatchVersion = Math.Max(0, version.Build) };
            }
        }
    }

    /// <summary>The program's bundle: its identifier is the entry assembly's name.</summary>
    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        public string BundleIdentifier => (Assembly.GetEntryAssembly() ?? typeof(NSBundle).Assembly).GetName().Name;
    }

    /// <summary>Locales from .NET cultures; the preferred language is the current UI culture.</summary>
    public class NSLocale : NSObject
    {
        private readonly CultureInfo _culture;

        private NSLocale(CultureInfo culture) => _culture = culture;

        public static string[] PreferredLanguages => new[] { CultureInfo.CurrentUICulture.Name }.Where(x => x.Length > 0).ToArray();

        public static NSLocale FromLocaleIdentifier(string ident) => new NSLocale(CultureInfo.GetCultureInfo(ident));

        public string LanguageCode => _culture.TwoLetterISOLanguageName;
    }

    public class NSIndexPath : NSObject
    {
        private NSIndexPath(nint item, nint section)
        {
            Item = item;
            Section = section;
        }

        public nint Item { get; }
        public nint Section { get; }

        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(item, section);
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string str, NSDictionary attributes)
        {
            Value = str;
            Attributes = attributes;
        }

        public string Value { get; }
        public NSDictionary Attributes { get; }
    }
}
