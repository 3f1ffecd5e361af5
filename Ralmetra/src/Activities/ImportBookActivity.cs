using System;
using Android.OS;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Utils.Import;

namespace Ralmetra.Activities
{
    using Log = global::Ralmetra.Core.Utils.Diag.Log;

    /// <summary>
    /// A screen that can take a book file from outside (an ACTION_VIEW intent) into the library
    /// before it shows it. ImportFile starts the library's Importer on its own thread; a book that
    /// ends in the library (imported, or found there already) is handed to OnImportSucceed, any
    /// other end to OnImportCancelled, both on the UI thread. The running import and the last
    /// state it reported are retained across a configuration change in an ImportBookState.
    /// </summary>
    public abstract class ImportBookActivity : BaseActivity
    {
        private ImportBookState _importState = new ImportBookState();

        protected event Action<VersionInfo> OnImportSucceed;

        /// <summary>The content type that ImportFile's caller passes for this screen's files.</summary>
        protected abstract ContentType ImportType { get; }

        protected abstract void OnImportCancelled();

        protected bool ImportInProgress => _importState.ImportInProgress;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A recreated screen takes over the import its previous instance started. A state the
            // import reached while no instance listened is repeated to this one.
            if (LastCustomNonConfigurationInstance is ImportBookState retained && retained.Importer != null)
            {
                _importState = new ImportBookState { Importer = retained.Importer, LastSeenImportState = retained.LastSeenImportState };
                _importState.Importer.OnStateChange += Importer_OnStateChange;
                if (_importState.Importer.CurrentState != _importState.LastSeenImportState)
                    _importState.Importer.RepeatLastEvent();
            }
        }

        protected void ImportFile(string path, ContentType type)
        {
            Log.Verbose(this, "ImportFile {0} {1}", path, type);
            var importer = new Importer();
            _importState.Importer = importer;
            _importState.LastSeenImportState = ImportState.STARTED;
            importer.OnStateChange += Importer_OnStateChange;
            importer.StartImport(path, type);
        }

        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
            if (_importState.Importer != null)
                _importState.Importer.OnStateChange -= Importer_OnStateChange;
            return new ImportBookState { Importer = _importState.Importer, LastSeenImportState = _importState.LastSeenImportState };
        }

        protected override void OnDestroy()
        {
            if (_importState.Importer != null)
                _importState.Importer.OnStateChange -= Importer_OnStateChange;
            base.OnDestroy();
        }

        private void Importer_OnStateChange(ImportEventArgs args)
        {
            _importState.LastSeenImportState = args.State;
            if (IsFinal(args.State))
            {
                RunOnUiThread(() => FinishImport(args.State, args.Version));
            }
        }

        private void FinishImport(ImportState state, VersionInfo version)
        {
            if (_importState.Importer == null)
                return;
            _importState.Importer.OnStateChange -= Importer_OnStateChange;
            _importState.Importer = null;

            if ((state == ImportState.SUCCESS || state == ImportState.SUCCESS_ON_DUPLICATE) && version != null)
            {
                OnImportSucceed?.Invoke(version);
            }
            else
            {
                Log.Warning(this, "import ended in state {0}", state);
                OnImportCancelled();
            }
        }

        private static bool IsFinal(ImportState state) => state >= ImportState.SUCCESS;
    }
}
