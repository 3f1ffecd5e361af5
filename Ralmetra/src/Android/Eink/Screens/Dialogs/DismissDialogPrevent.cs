using Android.Content;
using Android.Views;
using System;

namespace Ralmetra.Android.Eink.Screens.Dialogs
{
    public class DismissDialogPrevent : Java.Lang.Object, IDialogInterfaceOnKeyListener
    {
        public event Action OnBackPressed;

        /// <summary>
        /// Always returns true for Search on its first press and for both volume keys, so the
        /// dialog never passes them on. Back is reported to listeners but not consumed.
        /// </summary>
        public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
        {
            // search button - ignore
            if (e.KeyCode == Keycode.Search && e.RepeatCount == 0)
            {
                // setting it as handled prevents from opening menu
                return true;
            }
            else if (e.KeyCode == Keycode.Back)
            {
                // back button - notify
                OnBackPressed?.Invoke();
            }

            // handle volume buttons properly, so the menu won't be opened when they are pressed
            if (e.KeyCode == Keycode.VolumeDown || e.KeyCode == Keycode.VolumeUp)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Subscribers are dropped on dispose so the Java peer no longer holds the handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            OnBackPressed = null;
        }
    }
}
