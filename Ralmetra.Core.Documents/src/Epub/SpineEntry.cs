namespace Ralmetra.Core.Documents.Epub {
    using System;

    /// <summary>
    /// Single entry in spine. Spine describes actual reading order, and in case of EPub - it contains links to mapped 
    /// HTMLs
    /// </summary>
    public class SpineEntry {
        public string Filename { get; set; }
        public Int64 BytesBefore { get; set; }
        public Int64 Size { get; set; }
        public bool IsMissing { get; set; }

        public int PagesCountEst {
            get {
                // Always at least one page; for example a size of 2500 at 1000 bytes per page
                // estimates 2, and a size of 0 gives 1.
                return Math.Max(1, (int)((float)Size / (float)EPubConst.BytesPerPage));
            }
        }

        public ChapterInfo Chapter { get; internal set; }  

        public SpineEntry(string filename) {
            // The name is decoded once on construction so it matches the decoded NCX src values.
            Filename = UrlUtils.decodeUrl(filename);
         }
    }
}
