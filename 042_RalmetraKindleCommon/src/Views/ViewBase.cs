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

        protected void MarkInteraction()
        {
            Reporter.TrackEvent(GetType().Name, ReportAction.Interaction, Window?.Title);
        }

        protected void Error(Exception exception)
        {
            OnError?.Invoke(this, exception);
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
