/*
 * Base for adapters that hold their context through a weak reference and choose text colour by the
 * viewer's day or night mode. UseContext runs an action only while the context is still alive, and
 * DailyTextColor uses it to read Config.Instance.ViewerSettings.Mode.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Android.Content.Res;
using Color = global::Android.Graphics.Color;

namespace Ralmetra.Helpers.Adapters
{
    public abstract class CustomBaseAdapter<T, TC> : BaseAdapter<T> where TC : Context
    {
        private Color _dayTextColor = Color.Black;
        private Color _nightTextColor = Color.White;

        /// <summary>
        /// Weak, so the adapter does not keep the context from being collected; the context
        /// constructor sets it.
        /// </summary>
        protected System.WeakReference<TC> _context;

        protected Color DayTextColor
        {
            get { return _dayTextColor; }
        }

        protected Color NightTextColor
        {
            get { return _nightTextColor; }
        }

        protected Color DailyTextColor
        {
            get
            {
                // Starts as the day colour and stays so when the context is gone or the mode is
                // neither DAY nor NIGHT. Example: NIGHT with a live context gives white.
                var color = _dayTextColor;

                UseContext(context =>
                {
                    switch (Config.Instance.ViewerSettings.Mode)
                    {
                        case ViewerMode.DAY:
                            color = _dayTextColor;
                            break;
                        case ViewerMode.NIGHT:
                            color = _nightTextColor;
                            break;
                    }
                });

                return color;
            }
        }

        public bool UseDailyTextColor { get; set; }

        public CustomBaseAdapter()
        {
        }

        public CustomBaseAdapter(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public CustomBaseAdapter(TC context)
        {
            _context = new WeakReference<TC>(context);
        }

        /// <summary>
        /// Skips the action entirely once the target has been collected.
        /// </summary>
        protected void UseContext(Action<TC> action)
        {
            TC context;
            if (_context.TryGetTarget(out context))
            {
                action(context);
            }
        }
    }
}
