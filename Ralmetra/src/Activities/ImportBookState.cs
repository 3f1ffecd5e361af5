using Android.Runtime;
using Java.Lang;
using Ralmetra.Reader.Utils.Import;
using Object = Java.Lang.Object;

namespace Ralmetra.Activities
{
    /// <summary>
    /// Holds book import progress as a Java object, so it can be handed across Android lifecycle
    /// calls.
    /// </summary>
    public class ImportBookState : Object
    {
        public ImportBookState()
        {
        }

        public ImportBookState(System.IntPtr ptr, JniHandleOwnership own)
            : base(ptr, own)
        {
        }

        /// <summary>
        /// Jesli import jest w trakcie to ta zmienna jest ustawiona i odwoluje sie do tego obiektu
        /// </summary>
        public Importer Importer { get; set; }

        public ImportState LastSeenImportState { get; set; }
    
        public bool ImportInProgress
        {
            // Progress is tracked only by whether an Importer is set. Callers must clear it to
            // null when the import ends.
            get { return !ReferenceEquals(Importer, null); }
        }
    }
}
