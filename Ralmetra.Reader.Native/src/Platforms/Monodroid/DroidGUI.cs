#if ANDROID
using System;

namespace Ralmetra.Reader.Native.Platforms.Monodroid {

    /// <summary>
    /// Zawiera implementację zależnego od platformy GUI.
    /// </summary>
    internal class DroidGUI : IPlatformDependentGUI {

        public bool HasWifiScreen {
            get {
                return false;
            }
        }

        public void ShowWifiScreen(params object[] p) {
            throw new NotSupportedException();
        }

    }

}
#endif
