/*
 * Loads an EPUB through two delegates, one opening an inner file as a stream and one giving its
 * size, which must be set before OpenEpub runs. OpenEpub reads META-INF/container.xml, loads the
 * first root file's package, derives OpsDir, the styles and the spine, gives spine entries byte
 * sizes and offsets, and deserializes the NCX table of contents when the spine names one.
 * getFlattenedNcx turns the NCX tree into a cached list in play order, which GetChapterNameForFile
 * searches to name the chapter holding a spine file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ralmetra.Core.Documents.Epub;
using Ralmetra.Core.Documents.Epub.OPF;
using Ralmetra.Core.Utils.Diag;
using package = Ralmetra.Core.Documents.Epub.OPF.package;

namespace Ralmetra.Core.Documents
{
	public class EpubDocument: IDisposable
	{
		/// <summary>
		/// The archive sources return null for a missing file, which OpenEpub and OpenTocFile check
		/// for.
		/// </summary>
		protected Func<string, Stream> getFileStream;
		/// <summary>
		/// setupSizes calls this only when zip is null, and treats a negative result as a missing
		/// file.
		/// </summary>
		protected Func<string, long> getFileSize;
		/// <summary>
		/// Null for folder books; setupSizes and Dispose branch on it.
		/// </summary>
		protected ZipContainer zip;

		public Ncx Ncx {
			get;
			protected set;
		}


		public Spine Spine {
			get;
			protected set;
		}

		public string OpsDir {
			get;
			protected set;
		}

		public List<string> Styles {get; protected set;}

		protected EpubDocument ()
		{
			Styles = new List<string> ();
		}

		/// <summary>
		/// zip may be null, in which case setupSizes takes sizes from getFileSize.
		/// </summary>
		public static EpubDocument OpenEpub(ZipContainer zip, Func<string, Stream> getFileStream, Func<string, Int64> getFileSize)
		{
			EpubDocument doc = new EpubDocument {
				getFileStream = getFileStream,
				getFileSize = getFileSize,
				zip= zip
			};
			doc.OpenEpub ();
			Log.Verbose (doc, "epub open end");
			return doc;
		}

		/// <summary>
		/// Filled by the first getFlattenedNcx call and not cleared anywhere in this class, not
		/// even by Dispose.
		/// </summary>
		private List<FlattenedNavPoint> flatNcx;

		protected void OpenEpub ()
		{
			using (new TimeTrace (this, "OpenEpub")) {
				try {
					Ralmetra.Core.Documents.Epub.Container c = null;
					using (Stream cs = getFileStream.Invoke ("META-INF/container.xml")) {
						if (cs == null)
							throw new FileNotFoundException ("META-INF/container.xml not found in EPUB");
						c = Epub.Container.Deserialize (cs);
					}

					PackageMini packageMini = null;
					package packageRaw = null;
					// Only the first root file is read.
					using (Stream packStream = getFileStream.Invoke (c.RootFiles [0].FullPath)) {
						if (packStream == null)
							throw new FileNotFoundException (c.RootFiles [0].FullPath + " not found in EPUB");
						TimeTrace.SplitTime ("before package loading");
						packageMini = packageLoader.Load (packStream, out packageRaw);
					}

					// The package file's folder: "OEBPS/content.opf" gives "OEBPS", and a package
					// at the root gives an empty string.
					OpsDir = Path.GetDirectoryName (c.RootFiles [0].FullPath);

					TimeTrace.SplitTime ("before getToc");

					Styles = packageLoader.GetStyles (packageMini, OpsDir);
					Spine = packageLoader.GetToc (packageMini, OpsDir);

					// Must follow GetToc, since it fills in the spine GetToc builds and may remove
					// entries from it.
					setupSizes (Spine, zip, getFileSize);

					// The toc attribute is a manifest id; if no item matches, idx ends at
					// Items.Length and Ncx stays null.
					if (!String.IsNullOrEmpty (packageMini.spine.toc)) {
						int idx = 0;
						for (idx = 0; idx < packageMini.manifest.Items.Length; idx++) {
							if (packageMini.manifest.Items [idx].id == packageMini.spine.toc)
								break;
						}
						if (idx < packageMini.manifest.Items.Length) {
							string fpath = OpsDir + "/" + packageMini.manifest.Items [idx].href; 
							// Trimming covers an empty OpsDir, where the concatenation gives
							// "/toc.ncx".
							fpath = fpath.TrimStart ('/');
							using (Stream tocStream = OpenTocFile (fpath)) {
								if (tocStream != null)
									Ncx = Ncx.Deserialize (tocStream);
								else
									Log.Error ("Ncx stream == NULL!");
							}
						}
					}
				}
				catch (Exception ex) {
					// Logs and rethrows the original exception, so a constructor calling OpenEpub
					// fails with it.
					Log.Warning (this, ex.ToString ());
					throw;
				}
			}
		}

		/// <summary>
		/// Prefixes OpsDir to a relative path that does not already contain it: OpsDir "OEBPS" and
		/// "ch1.html" combine with the platform separator. Leading '/' is then stripped before
		/// lookup.
		/// </summary>
		public Stream OpenFile (string path)
		{
			if (!String.IsNullOrEmpty(OpsDir) && !path.Contains(OpsDir) && !Path.IsPathRooted(path))
				path = Path.Combine (OpsDir, path);
			path = path.TrimStart ('/');
			return getFileStream.Invoke (path);
		}

		/// <summary>
		/// Rewrites the NCX one tag per line: the text is joined onto a single line, split after
		/// every '&gt;', each piece trimmed, and pieces starting with "&lt;?xml", "&lt;!DOCTYPE" or
		/// "\"http" dropped. The rest get '&gt;' back and a newline, except a bare "&lt;text&gt;",
		/// so "&lt;text&gt;Intro&lt;/text&gt;" is written as "&lt;text&gt;Intro&lt;/text&gt;" on
		/// one line. Disposing the reader closes raw; the returned MemoryStream is at position 0
		/// and belongs to the caller.
		/// </summary>
		public Stream OpenTocFile(string path)
		{
			Stream raw = getFileStream.Invoke (path);
			if (raw == null)
				return null;
			using (StreamReader stream = new StreamReader (raw, Encoding.UTF8)) {
				IEnumerable<string> result = stream.ReadToEnd ().Trim ().Replace ("\r\n", "").Replace ("\n", "").Split ('>').Select (x => x.Trim ());
				MemoryStream ms = new MemoryStream ();
				foreach (string x in result) {
					if (!x.StartsWith ("<?xml") && !x.StartsWith ("<!DOCTYPE") && !x.StartsWith ("\"http")) {
						string x2 = x + ">";
						if (x2 != "<text>") {
							x2 += "\n"; 
						}
						byte[] data = System.Text.Encoding.UTF8.GetBytes (x2);
						ms.Write (data, 0, data.Length);
					}
				}
				ms.Flush ();
				ms.Seek (0, SeekOrigin.Begin);
				return ms;
			}
		}

		/// <summary>
		/// Sizes come from the archive's entries, or, for a folder book (no archive), from
		/// getFileSize for each spine file. Example with sizes
		/// 100, 250 and 50: BytesBefore is 0, 100 and 350, and TotalBytes is 400. Missing files get
		/// size 0 and are removed from the spine afterwards.
		/// </summary>
		static void setupSizes(Spine s, ZipContainer zip, Func<string, Int64> getFileSize)
		{
			// For an archive every entry is indexed, not just spine files; the spine loop looks
			// names up here.
			var dict = new Dictionary<string, Int64> (zip != null ? zip.ZipFile.Count : 0);
			var doubleEntries = new Dictionary<string, bool> ();
			if (zip == null) {
				foreach (SpineEntry se in s.Items) {
					// -1 marks a file absent from the folder.
					long size = getFileSize (se.Filename);
					if (size >= 0)
						dict [se.Filename] = size;
				}
			} else foreach (var ze in zip.ZipFile) {
				// A name seen twice is flagged for removeDuplicateFiles, and the later entry's
				// size wins in dict.
				if (dict.ContainsKey (ze.FileName)) {
					Log.Warning ("EpubDocument", "duplicate spine entry: {0}", ze.FileName);
					doubleEntries [ze.FileName] = true;
				}
				dict [ze.FileName] = ze.UncompressedSize;
			}
			if (doubleEntries.Count > 0) {
				s.removeDuplicateFiles (doubleEntries);
			}

			bool anyMissing = false;
			s.TotalBytes = 0;
			foreach (SpineEntry se in s.Items) {
				// A missing file does not advance TotalBytes, so offsets of the files after it
				// stay contiguous.
				if (dict.ContainsKey (se.Filename)) {
					se.Size = dict [se.Filename];
					se.BytesBefore = s.TotalBytes;
					s.TotalBytes += se.Size;
				} else {
					Log.Warning ("EpubDocument", "file {0} is listed in spine but is not present in epub file", se.Filename);
					anyMissing = true;
					se.Size = 0;
					se.IsMissing = true;
				}
			}
			if (anyMissing)
				s.removeMissingFiles ();
		}

		/// <summary>
		/// Walks navMap depth first, numbering points in declaration order with top level as level
		/// 0, then sorts by playOrder, using the declaration number where playOrder is empty.
		/// Example: A declared 0 with playOrder "2" and B declared 1 with "1" sort as B, A.
		/// int.Parse throws on a non-numeric playOrder, and Ncx must be loaded. Later calls return
		/// the same cached list.
		/// </summary>
		public List<FlattenedNavPoint> getFlattenedNcx ()
		{
			if (flatNcx != null)
				return flatNcx;
			List<FlattenedNavPoint> list = new List<FlattenedNavPoint> ();
			int idx = 0;
			foreach (Ncx.NavPoint point in this.Ncx.navMap) {
				FlattenedNavPoint fp = new FlattenedNavPoint (point, 0) {
					DeclarationOrder = idx++
				};
				list.Add (fp);
				this.visitNavPoint (point, list, 1, ref idx);
			}
			list.Sort ((FlattenedNavPoint p1, FlattenedNavPoint p2) => {
				int order1 = !String.IsNullOrEmpty(p1.playOrder) ? int.Parse(p1.playOrder) : p1.DeclarationOrder;
				int order2 = !String.IsNullOrEmpty(p2.playOrder) ? int.Parse(p2.playOrder) : p2.DeclarationOrder;
				return order1.CompareTo (order2);
			});

			flatNcx = list;
			return list;
		}

		/// <summary>
		/// Recursing before the next sibling puts a parent's whole subtree ahead of that sibling;
		/// idx is passed by ref so numbers stay unique across the tree.
		/// </summary>
		private void visitNavPoint (Ncx.NavPoint point, List<FlattenedNavPoint> list, int level, ref int idx)
		{
			if (point.navPoints == null || point.navPoints.Length == 0)
				return;
			foreach (var nav in point.navPoints) {
				if (nav != null) {
					FlattenedNavPoint np = new FlattenedNavPoint (nav, level) {
						DeclarationOrder = idx++
					};
					list.Add (np);
					visitNavPoint (nav, list, level + 1, ref idx);
				}
			}
		}

		public string GetChapterNameForFile (string file)
		{
			// An empty file returns at once without building the flattened list.
			if (String.IsNullOrEmpty (file))
				return String.Empty;
			return GetChapterNameForFile (file, getFlattenedNcx ());
		}

		/// <summary>
		/// Returns the label of the first point whose trimmed src equals file; failing that, the
		/// point aimed at the latest earlier spine file, first point winning ties. Example: spine
		/// [a, b, c], file c, points for a and b only: b wins with index 1 over 0. Returns empty
		/// when file is not in the spine or nothing matches. existing.Add throws if two spine
		/// entries up to filePos trim to the same name.
		/// </summary>
		public string GetChapterNameForFile (string file, List<FlattenedNavPoint> flattenedNcx)
		{
			int filePos = Spine.getFilePosition (file);
			if (filePos == -1)
				return String.Empty;
			var existing = new Dictionary<string, int> ();
			for (int i = 0; i <= filePos; ++i) {
				existing.Add (Spine.TrimFilename (Spine.Items [i].Filename), i);
			}
			int result = -1;
			int idx = 0;
			int currentScore = -1;
			foreach (FlattenedNavPoint fpoint in flattenedNcx) {
				string fpath = Spine.TrimFilename (fpoint.content.src);
				if (fpath == file) {
					result = idx;
					break;
				} else if (existing.ContainsKey (fpath)) {
					int pos = existing [fpath];
					if (pos > currentScore) {
						currentScore = pos;
						result = idx;
					}
				}
				++idx;
			}
			if (result == -1) {
				Log.Verbose (this, "chapter name not found");
				return String.Empty;
			}
			return flattenedNcx [result].navLabel.label;
		}

		public void Dispose ()
		{
			// Only archive sources hold a ZipFile to dispose here.
			if (this.zip != null) {
				if (this.zip.ZipFile != null)
					this.zip.ZipFile.Dispose ();
			}
			this.Ncx = null;
			this.Spine = null;
			// With the delegates cleared, any later OpenFile or OpenTocFile call throws.
			this.getFileStream = null;
			this.getFileSize = null;
		}
	}
}
