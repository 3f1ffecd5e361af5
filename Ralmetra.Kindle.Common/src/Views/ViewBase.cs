using System;
using Ralmetra.Kindle.Reporting;
using Ralmetra.Kindle.Reporting.Model.Data;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    /// <summary>
    /// A window of the desktop program: holds its Xwt window and icon, reports it to analytics
    /// and passes the errors it catches to the controller (OnError).
    /// </summary>
    public abstract class ViewBase : IDisposable
    {
        protected readonly Image favIcon;

        protected ViewBase(Image favIcon)
        {
            this.favIcon = favIcon;
        }

        public event Action<ViewBase, Exception> OnError;

        public Window Window { get; protected set; }

        /// <summary>The Mac toolkit lays out some widgets with other offsets than Windows.</summary>
        public static bool IsMac => Toolkit.CurrentEngine != null && Toolkit.CurrentEngine.Type == ToolkitType.XamMac;

        protected void Report(string label)
        {
            Reporter.TrackScreenView(GetType().Name, ReportAction.Shown, label);
        }

        /// <summary>When the user last acted in any window (updates wait for the user to be idle).</summary>
        public static DateTime LastInteraction { get; private set; } = DateTime.Now;

        protected void MarkInteraction()
        {
            LastInteraction = DateTime.Now;
            Reporter.TrackEvent(GetType().Name, ReportAction.Interaction, Window?.Title);
        }

        protected void Error(Exception exception)
        {
            OnError?.Invoke(this, exception);
        }

        /// <summary>Shows the window in front of the others.</summary>
        public void Present()
        {
            Window?.Present();
        }

        public virtual void Close()
        {
            Window?.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Window?.Dispose();
            }
        }
    }
}
