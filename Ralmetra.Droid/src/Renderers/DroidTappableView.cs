/*
 * A RelativeLayout that turns clicks into command execution. Init creates a TappableViewImpl,
 * which holds the ripple options, and subscribes HandleClick to Click. A click runs Command with
 * CommandParameter only when the command is non-null and CanExecute accepts that same parameter.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using System.Windows.Input;
    using global::Android.Content;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Widget;
    using Optional;
    using Optional.Linq;

    public class DroidTappableView : RelativeLayout
    {
        private TappableViewImpl _tappableViewImpl;

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        /// <summary>
        /// Both ripple options are stored in the helper rather than in this view, so Init must have
        /// run before they are read or set.
        /// </summary>
        public bool DisableRippleEffect
        {
            get => _tappableViewImpl.DisableRippleEffect;
            set => _tappableViewImpl.DisableRippleEffect = value;
        }

        public bool BorderlessEffect
        {
            get => _tappableViewImpl.BorderlessEffect;
            set => _tappableViewImpl.BorderlessEffect = value;
        }

        public DroidTappableView(Context context) : base(context)
        {
            Init();
        }

        public DroidTappableView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidTappableView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DroidTappableView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected DroidTappableView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Init()
        {
            _tappableViewImpl = new TappableViewImpl(this);
            // Detached again in Dispose, whatever the disposing flag.
            Click += HandleClick;
        }

        protected override void Dispose(bool disposing)
        {
            Click -= HandleClick;
            base.Dispose(disposing);
        }

        private void HandleClick(object sender, EventArgs e)
        {
            // A null command, or CanExecute returning false, makes the click do nothing.
            Command.SomeNotNull().Where(cmd => cmd.CanExecute(CommandParameter))
                .MatchSome(cmd => cmd.Execute(CommandParameter));
        }
    }
}
