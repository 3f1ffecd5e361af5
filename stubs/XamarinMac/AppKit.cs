// Stand-in for Xamarin.Mac's AppKit (macOS): the application and its delegate, the status-bar menu,
// windows, views and controls as plain objects holding their values. Xwt.XamMac's stand-in shows the
// status-bar menu and the views in the terminal; notifications are printed there. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSStatusItemLength { Variable = -1, Square = -2 }
    public enum NSTextAlignment { Left, Right, Center, Justified, Natural }
    public enum NSImageAlignment { Center, Top, TopLeft, TopRight, Left, Bottom, BottomLeft, BottomRight, Right }
    public enum NSBoxType { NSBoxPrimary, NSBoxSecondary, NSBoxSeparator, NSBoxOldStyle, NSBoxCustom }
    public enum NSFocusRingType { Default, None, Exterior }
    public enum NSCompositingOperation { Clear, Copy, SourceOver }
    public enum NSCollectionViewScrollDirection { Vertical, Horizontal }

    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        /// <summary>Ends the process, as the host ends an application that terminates.</summary>
        public void Terminate(NSObject sender) => Environment.Exit(0);
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => false;
    }

    /// <summary>Applications running with a bundle identifier: on this host only the current process.</summary>
    public class NSRunningApplication : NSObject
    {
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) =>
            bundleIdentifier == NSBundle.MainBundle.BundleIdentifier ? new[] { new NSRunningApplication() } : Array.Empty<NSRunningApplication>();
    }

    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        protected NSResponder(IntPtr handle) : base(handle)
        {
        }

        public virtual void MouseUp(NSEvent theEvent)
        {
        }
    }

    public class NSEvent : NSObject
    {
    }

    public class NSWindow : NSResponder
    {
        public NSWindow(IntPtr handle) : base(handle)
        {
        }

        public NSWindow(NSCoder coder)
        {
        }
    }

    public class NSWindowController : NSResponder
    {
        public NSWindowController(IntPtr handle) : base(handle)
        {
        }

        public NSWindowController(NSCoder coder)
        {
        }

        public NSWindowController(string windowNibName) => WindowNibName = windowNibName;

        public string WindowNibName { get; }

        public NSWindow Window { get; set; }
    }

    public class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> _items = new List<NSMenuItem>();

        public NSMenuItem[] Items => _items.ToArray();

        public bool AutoEnablesItems { get; set; } = true;

        public void AddItem(NSMenuItem newItem) => _items.Add(newItem);
    }

    public class NSMenuItem : NSObject
    {
        private NSMenuItem()
        {
        }

        public NSMenuItem(string title, EventHandler handler)
        {
            Title = title;
            Activated += handler;
        }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public event EventHandler Activated;

        public string Title { get; set; } = string.Empty;
        public bool Hidden { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSeparatorItem { get; private set; }

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSStatusBar : NSObject
    {
        private readonly List<NSStatusItem> _items = new List<NSStatusItem>();

        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        internal NSStatusItem[] Items
        {
            get
            {
                lock (_items)
                    return _items.ToArray();
            }
        }

        public NSStatusItem CreateStatusItem(NSStatusItemLength length)
        {
            var item = new NSStatusItem();
            lock (_items)
                _items.Add(item);
            return item;
        }

        public void RemoveStatusItem(NSStatusItem item)
        {
            lock (_items)
                _items.Remove(item);
        }
    }

    public class NSStatusItem : NSObject
    {
        public NSImage Image { get; set; }
        public NSImage AlternateImage { get; set; }
        public bool HighlightMode { get; set; }
        public bool Visible { get; set; } = true;
        public NSMenu Menu { get; set; }
    }

    public class NSUserNotification : NSObject
    {
        public const string NSUserNotificationDefaultSoundName = "DefaultSoundName";

        public string Title { get; set; }
        public string InformativeText { get; set; }
        public NSDate DeliveryDate { get; set; }
        public string SoundName { get; set; }
    }

    public class UNCDidActivateNotificationEventArgs : EventArgs
    {
        public UNCDidActivateNotificationEventArgs(NSUserNotification notification) => Notification = notification;
        public NSUserNotification Notification { get; }
    }

    public delegate bool UNCShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification);

    /// <summary>Delivers a notification by printing it in the terminal.</summary>
    public class NSUserNotificationCenter : NSObject
    {
        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public event EventHandler<UNCDidActivateNotificationEventArgs> DidActivateNotification;

        public UNCShouldPresentNotification ShouldPresentNotification { get; set; }

        public void ScheduleNotification(NSUserNotification notification)
        {
            if (ShouldPresentNotification?.Invoke(this, notification) ?? true)
                Console.WriteLine($"[notification] {notification.Title}: {notification.InformativeText}");
        }
    }

    public class NSColor : NSObject
    {
        private NSColor(double red, double green, double blue, double alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public static NSColor White => new NSColor(1, 1, 1, 1);
        public static NSColor Clear => new NSColor(0, 0, 0, 0);

        public double Red { get; }
        public double Green { get; }
        public double Blue { get; }
        public double Alpha { get; }

        public static NSColor FromRgba(double red, double green, double blue, double alpha) => new NSColor(red, green, blue, alpha);

        public void DrawSwatchInRect(CGRect rect)
        {
        }
    }

    public class NSFont : NSObject
    {
        private NSFont(string fontName, double fontSize)
        {
            FontName = fontName;
            PointSize = (NFloat)fontSize;
        }

        public string FontName { get; }
        public NFloat PointSize { get; }

        public static NSFont FromFontName(string fontName, double fontSize) => new NSFont(fontName, fontSize);
    }

    /// <summary>An image with the pixel size read from its PNG header; drawing into it does nothing.</summary>
    public class NSImage : NSObject
    {
        public NSImage(string fileName) : this(File.Exists(fileName) ? File.ReadAllBytes(fileName) : null)
        {
        }

        public NSImage(CGSize size)
        {
            Size = size;
            IsValid = true;
        }

        private NSImage(byte[] data)
        {
            // PNG: the IHDR chunk's width and height follow the 8-byte signature and 8-byte chunk header.
            if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Size = new CGSize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
                IsValid = true;
            }
        }

        public CGSize Size { get; set; }
        public bool IsValid { get; }
        public bool Template { get; set; }

        public static NSImage FromStream(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new NSImage(memory.ToArray());
            }
        }

        public void LockFocus()
        {
        }

        public void UnlockFocus()
        {
        }

        public void DrawInRect(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, NFloat delta)
        {
        }

        private static int ReadBigEndian(byte[] data, int offset) =>
            (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> _subviews = new List<NSView>();
        private bool _wantsLayer;

        public NSView()
        {
        }

        public NSView(IntPtr handle) : base(handle)
        {
        }

        public NSView(NSCoder coder)
        {
        }

        public NSView[] Subviews => _subviews.ToArray();
        public CGRect Frame { get; set; }
        public bool Hidden { get; set; }
        public CALayer Layer { get; set; }

        public bool WantsLayer
        {
            get => _wantsLayer;
            set
            {
                _wantsLayer = value;
                if (value && Layer == null)
                    Layer = new CALayer();
            }
        }

        public void AddSubview(NSView aView) => _subviews.Add(aView);
    }

    public class NSControl : NSView
    {
        public virtual string StringValue { get; set; } = string.Empty;
        public NSFont Font { get; set; }
        public NSTextAlignment Alignment { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class NSTextField : NSControl
    {
        private NSAttributedString _attributedStringValue;

        public bool Editable { get; set; } = true;
        public bool Bezeled { get; set; } = true;
        public bool AllowsEditingTextAttributes { get; set; }
        public bool DrawsBackground { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSColor TextColor { get; set; }
        public string PlaceholderString { get; set; }
        public NSFocusRingType FocusRingType { get; set; }

        public NSAttributedString AttributedStringValue
        {
            get => _attributedStringValue ?? new NSAttributedString(StringValue, new NSDictionary());
            set
            {
                _attributedStringValue = value;
                StringValue = value?.Value ?? string.Empty;
            }
        }

        /// <summary>The text's size at about 6 points a character and 14 a line, within the given size.</summary>
        public CGSize SizeThatFits(CGSize size)
        {
            const double charWidth = 6, lineHeight = 14;
            var width = Math.Max((double)size.Width, charWidth);
            var textWidth = StringValue.Length * charWidth;
            var lines = Math.Max(1, Math.Ceiling(textWidth / width));
            return new CGSize(Math.Min(textWidth, width), Math.Min(lines * lineHeight, Math.Max((double)size.Height, lineHeight)));
        }
    }

    public class NSSearchFieldDelegate : NSObject
    {
        public virtual void Changed(NSNotification notification)
        {
        }
    }

    public class NSSearchField : NSTextField
    {
        public NSSearchFieldDelegate Delegate { get; set; }
    }

    public class NSImageView : NSView
    {
        public NSImage Image { get; set; }
        public NSImageAlignment ImageAlignment { get; set; }
    }

    public class NSBox : NSView
    {
        public NSBoxType BoxType { get; set; }
        public NFloat BorderWidth { get; set; }
        public NSColor FillColor { get; set; }
        public string Title { get; set; }
    }

    public class NSScrollView : NSView
    {
        public bool AutohidesScrollers { get; set; }
        public bool HasVerticalScroller { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public NSView DocumentView { get; set; }
    }

    public class NSMutableParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; }
        public NFloat LineSpacing { get; set; }
        public NFloat MaximumLineHeight { get; set; }
    }

    public static class NSStringAttributeKey
    {
        public static readonly NSString Font = new NSString("NSFont");
        public static readonly NSString ForegroundColor = new NSString("NSColor");
        public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
    }

    public class NSCollectionViewLayout : NSObject
    {
    }

    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
        public NSCollectionViewScrollDirection ScrollDirection { get; set; }
        public CGSize ItemSize { get; set; }
        public NFloat MinimumInteritemSpacing { get; set; }
        public NFloat MinimumLineSpacing { get; set; }
    }

    public class NSViewController : NSResponder
    {
        private NSView _view;

        public NSViewController()
        {
        }

        protected NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSViewController(NSCoder coder)
        {
        }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) => NibName = nibNameOrNull;

        public string NibName { get; }

        /// <summary>The view, loaded on first use from the class registered under the nib's name.</summary>
        public NSView View
        {
            get => _view ??= LoadView();
            set => _view = value;
        }

        public virtual void ViewDidAppear()
        {
        }

        public virtual void ViewDidDisappear()
        {
        }

        private NSView LoadView()
        {
            var type = NibName == null ? null : AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Array.Empty<Type>(); } })
                .FirstOrDefault(t => typeof(NSView).IsAssignableFrom(t) &&
                                     t.GetCustomAttributes(typeof(RegisterAttribute), false).OfType<RegisterAttribute>().Any(r => r.Name == NibName));
            return type == null ? new NSView() : (NSView)Activator.CreateInstance(type, IntPtr.Zero);
        }
    }

    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem(IntPtr handle) : base(handle)
        {
        }

        public NSCollectionViewItem(NSCoder coder) : base(coder)
        {
        }

        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull)
        {
        }
    }

    public class NSCollectionViewDataSource : NSObject
    {
        public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;

        public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;

        public virtual nint GetNumberOfSections(NSCollectionView collectionView) => 1;
    }

    /// <summary>A collection view that makes items of the class registered for an identifier, one per index.</summary>
    public class NSCollectionView : NSView
    {
        private readonly Dictionary<string, Type> _itemClasses = new Dictionary<string, Type>();

        public NSCollectionViewLayout CollectionViewLayout { get; set; }
        public NSCollectionViewDataSource DataSource { get; set; }

        public void RegisterClassForItem(Type itemClass, string identifier) => _itemClasses[identifier] = itemClass;

        public NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath) =>
            _itemClasses.TryGetValue(identifier, out var type) ? (NSCollectionViewItem)Activator.CreateInstance(type) : null;
    }
}
