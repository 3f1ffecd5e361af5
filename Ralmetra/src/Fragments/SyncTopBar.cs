using Android.App;
using Android.Widget;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Events;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// A top bar whose logo shows the sync: dimmed while the sync manager works, whole again when
    /// it is done. It follows the manager while the bar is shown.
    /// </summary>
    public abstract class SyncTopBar : BaseTopBarFragment
    {
        private const float SyncingLogoAlpha = 0.5f;

        protected abstract ImageView Logo { get; }

        public override void OnResume()
        {
            base.OnResume();
            SyncManager.Instance.OnStateChanged += SyncStateChanged;
            ShowSyncState(SyncManager.Instance.IsInProgress);
        }

        public override void OnPause()
        {
            SyncManager.Instance.OnStateChanged -= SyncStateChanged;
            base.OnPause();
        }

        private void SyncStateChanged(SyncStateEventArgs e)
        {
            var inProgress = SyncManager.Instance.IsInProgress;
            Activity?.RunOnUiThread(() => ShowSyncState(inProgress));
        }

        protected virtual void ShowSyncState(bool inProgress)
        {
            if (Logo != null)
            {
                Logo.Alpha = inProgress ? SyncingLogoAlpha : 1f;
            }
        }
    }
}
