using System;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Encapsulates result of an import
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// Newly downloaded VersionInfo instance
        /// </summary>        
        public VersionInfo Imported { get; set; }
        /// <summary>
        /// Import final state - ImportState
        /// </summary>
        public ImportState EndStatus { get; set; }
        /// <summary>   
        /// If EndStatus == ImportState.Error - here is the reason
        /// </summary>
        public Exception ErrorReason { get; set; }
    }
}
