// Stand-in for Xwt.XamMac's engine and application delegate (Xwt's macOS backend): when the Xwt
// loop starts, the engine creates the program's application delegate and tells it the application
// has finished launching; the status-bar menus that the program creates are the terminal's menu.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using Xwt.Backends;

namespace Xwt.Mac
{
    public class MacEngine : ToolkitEngineBackend
    {
        static MacEngine()
        {
            Application.EngineStart = Launch;
            Terminal.Menu = StatusBarMenu;
        }

        /// <summary>Creates the application delegate; the argument tells whether Xwt runs as a guest in another application.</summary>
        public static Func<bool, AppDelegate> DelegateRequested { get; set; }

        private static void Launch()
        {
            var appDelegate = DelegateRequested?.Invoke(false) ?? new AppDelegate(true);
            NSApplication.SharedApplication.Delegate = appDelegate;
            appDelegate.DidFinishLaunching(new NSNotification());
        }

        /// <summary>The shown, enabled items of the status-bar menus; disabled ones are listed without an action.</summary>
        private static IEnumerable<(string Text, Action Click)> StatusBarMenu() =>
            NSStatusBar.SystemStatusBar.Items
                .Where(statusItem => statusItem.Visible && statusItem.Menu != null)
                .SelectMany(statusItem => statusItem.Menu.Items)
                .Where(item => !item.Hidden && !item.IsSeparatorItem)
                .Select(item => item.Enabled ? (item.Title, (Action)item.Activate) : (item.Title + " (disabled)", () => { }));
    }

    [Register("XwtAppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public AppDelegate(bool launched) => Launched = launched;

        public bool Launched { get; }
    }
}
