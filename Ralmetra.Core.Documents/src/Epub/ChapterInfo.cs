/*
 * Holds one chapter's title, file and 16-bit index together with the spine entries it covers.
 * Assigning the entries points each entry's Chapter back at this object, so chapter and entries
 * stay linked both ways.
 */
namespace Ralmetra.Core.Documents.Epub {
	using System;
	using System.Text;
	
	public class ChapterInfo {
		public string ChapterTitle { get; set; }
		public string ChapterFile { get; set; }
		public Int16 ChapterIndex { get; set; }

        SpineEntry [] entries;
        public SpineEntry [] Entries {
            get {
                return entries;
            } 
            set {
                entries = value;
                // A null or empty array is stored as given, and no back-links are set.
                if (entries == null || entries.Length == 0) {
                    return;
                }
                foreach(var e in entries) {
                    e.Chapter = this;
                }
            }
        }

        public override String ToString() {
            var str = new StringBuilder();
            str.AppendFormat("[{0}],",ChapterIndex);
            str.AppendFormat("{0},", ChapterTitle);
            str.AppendFormat("{0},", ChapterFile);
            // For index 2, title Intro, file ch2.html and three entries this gives
            // "[2],Intro,ch2.html,entries=3"; a null entry array counts as 0.
            str.AppendFormat("entries={0}", Entries != null ? Entries.Length : 0);
            return str.ToString();
        }
	}
}
