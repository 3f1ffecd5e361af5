using System;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Arguments of ImportStateChanged event.
    /// </summary>
    public class ImportEventArgs
    {
        /// <summary>
        /// The Cancel flag is set by event handlers. The other properties are filled in by the
        /// importer.
        /// </summary>
        public string FilePath { get; internal set; }
        /// <summary>
        /// Importer state.
        /// </summary>
        public ImportState State { get; internal set; }
        public DocumentInfo Document { get; internal set; }
        /// <summary>
        /// This is set once a version is created, and on a duplicate it holds the existing version.
        /// Rollback deletes it, along with its files, when it is present.
        /// </summary>
        public VersionInfo Version { get; internal set; }
        public ContentInfo Content { get; internal set; }
        public Exception Error { get; internal set; }
        public int FileCopyProgress { get; internal set; }
        public bool IsCoverGenerated { get; internal set; }

        /// <value><c>Cancel</c> - set to true to cancel the current procedure.</value>
        public bool Cancel { get; set; }
        
        /// <value><c>UserState</c> - whatever has been passed to StartImport procedure.</value>
        public Object UserState { get; internal set; }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>New instance.</returns>
        public ImportEventArgs Clone()
        {
            // Cancel is not copied, so a cancel request applies only to the event in which it was
            // set. The clone shares the same object references.
            return new ImportEventArgs
            {
                FilePath = FilePath,
                Content = Content,
                Document = Document,
                Error = Error,
                FileCopyProgress = FileCopyProgress,
                IsCoverGenerated = IsCoverGenerated,
                State = State,
                UserState = UserState,
                Version = Version
            };
        }
    }
}
