/*
 * Keeps the ordered chapter entries of a book with an index to the current one, and tracks reading
 * progress as estimated pages and bytes. Setting Position recomputes every estimate through
 * UpdatePagesEst, while Next and Prev adjust PagesBeforeEst, PagesAfterEst and BytePosition step
 * by step, so both paths must give the same totals. Lookup methods resolve file names that may be
 * relative, contain "../" or carry a "#" anchor, by joining them with BaseDir or the current
 * file's directory. The byte and page conversions walk the entries in order, summing Size and
 * PagesCountEst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils;
using System.IO;

namespace Ralmetra.Core.Documents.Epub
{
	public class Spine
	{
		protected SpineEntry[] items;
		/// <summary>
		/// Index into items; -1 means the current file is the name held in fileOverride rather than
		/// a spine entry.
		/// </summary>
		protected int position;

		/// <summary>
		/// Name returned by CurrentFile and CurrentFileTrimmed when the CurrentFile setter could
		/// not find it among the entries.
		/// </summary>
		private string fileOverride;

		public string BaseDir { get; set; }

		public SpineEntry[] Items
		{
			get
			{
				return items;
			}
		}

		public string TocFile
		{
			get;
			protected set;
		}

		public SpineEntry CoverPage
		{
			get;
			set;
		}

		public string CoverImage
		{
			get;
			set;
		}

		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
				UpdatePagesEst();
			}
		}

		public long BytePosition
		{
			get;
			protected set;
		}

		public string CurrentFile
		{
			get
			{
				if (position < 0)
				{
					return fileOverride;
				}
				return items[position].Filename;
			}
			set
			{
				// GotoFile throws when no entry matches, so the name is kept as an override;
				// position is set directly to -1, which leaves the page and byte estimates
				// unchanged.
				try
				{
					GotoFile(value);
				}
				catch (Exception e)
				{
					fileOverride = value;
					position = -1;
				}
			}
		}

		/// <summary>
		/// returns file name without BaseDir part
		/// </summary>
		public string CurrentFileTrimmed
		{
			get
			{
				if (position < 0)
				{
					return fileOverride;
				}
				return TrimFilename(items[position].Filename);
			}
		}

        public string TrimFilename(string filename)
        {
            if (!filename.StartsWith(BaseDir))
            {
                return filename;
            }
            // Skips BaseDir and one separator character, e.g. BaseDir "OPS" and "OPS/ch1.html"
            // give "ch1.html".
            return filename.Substring(BaseDir.Length + 1);
        }

		public int CurrentPosition
		{
			get
			{
				return position;
			}
		}

		public SpineEntry CurrentItem
		{
			get
			{
				return items[position];
			}
		}

		/// <summary>
		/// in bytes
		/// </summary>
		public long CurrentItemSize
		{
			get
			{
				if ((position <= -1) || (position >= items.Length))
				{
					return 0;
				}
				return items[position].Size;
			}
		}

		public int Count
		{
			get
			{
				return items.Length;
			}
		}

		// estimated in pages
		public int TotalPagesEst
		{
			get;
			protected set;
		}

		public int PagesBeforeEst
		{
			get;
			protected set;
		}

		public int PagesAfterEst
		{
			get;
			protected set;
		}

		public long TotalBytes
		{
			get;
			set;
		}

		public Spine(SpineEntry[] items, string opsDir, string tocFile)
		{
			this.items = items;
			this.position = 0;
			this.BaseDir = opsDir;
			// An ".ncx" name leaves TocFile unset (null).
			if (!tocFile.EndsWith(".ncx"))
			{
				TocFile = BaseDir + "/" + tocFile;
			}
		}

		public Spine(string[] fullList, string opsDir)
		{
			BaseDir = opsDir;
			items = new SpineEntry[fullList.Length];
			for (int i = 0; i<fullList.Length; i++)
			{
				items[i] = new SpineEntry(fullList[i]);
			}
		}

		public void removeMissingFiles()
		{
			List<SpineEntry> files = new List<SpineEntry>();
			foreach (SpineEntry entry in items)
			{
				if (!entry.IsMissing)
				{
					files.Add(entry);
				}
			}
			items = files.ToArray();
		}

		/// <summary>
		/// For each key, only the last entry with that filename is removed and the first is kept;
		/// the dictionary values are not read. Entries [a, b, a] with key a become [a, b].
		/// </summary>
		public void removeDuplicateFiles(Dictionary<string, bool> duplicates)
		{
			List<SpineEntry>files= new List<SpineEntry>(items);
			foreach (KeyValuePair<string, bool> p in duplicates)
			{
				String filename = p.Key;
				int pos = -1;
				for (int i = files.Count - 1; i >= 0; i--)
				{
					if (files[i].Filename.Equals(filename))
					{
						pos = i;
						break;
					}
				}
				if (pos > -1)
				{
					files.RemoveAt(pos);
				}
				
			}
			items = files.ToArray();
		}

		public  SpineEntry GetEntry(string filename)
		{
			string originalName = (string)filename.Clone();
			string filenameSrc = filename;
			bool toSrc = false;
			// A relative name is resolved only when CurrentFile is known; each leading "../"
			// removes one directory from the current file's directory, e.g. current
			// "OPS/text/ch1.html" and "../img/p.html" give "OPS/img/p.html".
			if ((BaseDir != null) && ((BaseDir.Length == 0) || (!filename.StartsWith(BaseDir))))
			{
				if (CurrentFile != null)
				{
					string pathName = Path.GetDirectoryName(CurrentFile);
					if (filenameSrc.StartsWith("../"))
					{
						// back
						while(filenameSrc.StartsWith("../"))
						{
							filenameSrc = filenameSrc.Substring(3);
							pathName = Path.GetDirectoryName(pathName);
						}
						filenameSrc = pathName + "/" + filenameSrc;
					}
					else
					{
						// Two candidates are tried: relative to BaseDir and relative to the
						// current file's directory.
						filenameSrc = BaseDir + "/" + filename;
						filename = pathName + "/" + filename;
						toSrc = true;
					}
				}
			}

			foreach (SpineEntry entry in Items)
			{
				if ((entry.Filename == filenameSrc) || (toSrc && (entry.Filename == filename)))
				{
					return entry;
				}
			}

			// If the resolved name is rooted, the name as passed in is matched as a fallback.
			if (filenameSrc.StartsWith("/"))
			{
				foreach (SpineEntry entry in Items)
				{
					if ((entry.Filename == originalName) || (toSrc && (entry.Filename == originalName)))
					{
						return entry;
					}
				}
			}
			return null;
		}

		public string getFileNameForByte(long progressByte, out long fileOffset)
		{
			string fileName = null;
			long curPos = 0;
			fileOffset = -1;
			foreach (SpineEntry entry in Items)
			{
				// An entry covers bytes curPos through curPos + Size inclusive, so a byte on a
				// boundary goes to the earlier file. Sizes 100 and 200: byte 150 gives the second
				// file, offset 50; byte 100 gives the first, offset 100.
				if ((curPos <= progressByte) && ((entry.Size + curPos) >= progressByte))
				{
					fileName = entry.Filename;
					fileOffset = progressByte - curPos;
					break;
				}
				else
				{
					curPos = curPos + entry.Size;
				}
			}

			// Past the total size, the last file is returned and fileOffset stays -1.
			if (fileName == null)
			{
				fileName = Items[Items.Length - 1].Filename;
			}
			return fileName;
		}

		public int getFilePosition(string file)
		{
			string trimmed = TrimFilename(file);

            for (int i = 0; i < Items.Length; i++)
            {
                SpineEntry entry = Items[i];
                // Matches the full name, the trimmed entry name, or the trimmed query.
                if ((entry.Filename == file) || (TrimFilename(entry.Filename) == file) || (entry.Filename == trimmed))
                {
                    return i;
                }
            }
	        return -1;
		}

		public bool Prev()
		{
			if ((position >= 0) && (position < items.Length))
			{
				PagesAfterEst += items[position].PagesCountEst;
			}
			if (position > 0)
			{
				position--;
				// BytePosition counts bytes before the current chapter, so it drops by the size of
				// the chapter now current.
				BytePosition -= CurrentItem.Size;
			}
			else
				return false;


			// The chapter now current is no longer counted in PagesBeforeEst.
			if ((position >= 0) && (position < items.Length))
			{
				PagesBeforeEst -= items[position].PagesCountEst;
			}
			return true;
		}

		public bool Next()
		{
			// Pages are added only when a move to a following chapter happens.
			if ((position >= 0) && (position < items.Length - 1))
			{
				PagesBeforeEst += items[position].PagesCountEst;
			}

			if (position < items.Length - 1)
			{
				if (position >= 0)
				{
					BytePosition += CurrentItem.Size;
				}
				position++;
			}
			else
			{
				return false;
			}

			// The chapter now current is no longer counted in PagesAfterEst.
			if ((position >= 0) && (position < items.Length))
			{
				PagesAfterEst -= items[position].PagesCountEst;
			}

			return true;
		}

		public void UpdatePagesEst()
		{
			// One pass: the current chapter counts in neither PagesBeforeEst nor PagesAfterEst.
			// Page counts 3, 5, 2 at position 1 give before 3, after 2, total 10; TotalPagesEst is
			// at least 1.
			TotalPagesEst = 0;
			PagesAfterEst = 0;
			PagesBeforeEst = 0;
			BytePosition = 0;
			for (int i = 0; i < items.Length; i++)
			{
				TotalPagesEst += items[i].PagesCountEst;
				if (i < position)
				{
					PagesBeforeEst = TotalPagesEst;
					BytePosition += items[i].Size;
				}
				if (i > position)
				{
					PagesAfterEst += items[i].PagesCountEst;
				}
			}
			TotalPagesEst = Math.Max(TotalPagesEst, 1);
		}

		public void GotoFile(string addr)
		{
			int pos = addr.IndexOf('#');
			if (pos >= 0)
			{
				addr = addr.Substring(0, pos);
			}
			// Every "../" is removed, not only leading ones; "../text/ch2.html#p4" with BaseDir
			// "OPS" becomes "OPS/text/ch2.html".
			addr = addr.Replace("../", "");
			if (!addr.StartsWith(BaseDir))
			{
				addr = BaseDir + "/" + addr;
			}
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].Filename == addr)
				{
					Position = i;
					return;
				}
			}
			throw new FileNotFoundException(String.Format("file {0} not found in document", addr) );
		}

		public int GotoByteAddr(long addr)
		{
			int res = 0;
			long offs;
			offs = 0;
			for (res = 0; res < items.Length; res++)
			{
				offs = offs + items[res].Size;
				// Stops at the first entry whose end passes addr and rewinds offs to that entry's
				// start. Sizes 100 and 200: addr 250 gives entry 1 and returns 150.
				if (offs > addr)
				{
					offs = offs - items[res].Size;
					break;
				}
			}
			// Past the end the last entry is chosen and the returned offset can exceed its size:
			// addr 400 gives entry 1 and returns 300.
			if (res >= items.Length)
			{
				res = items.Length - 1;
				offs = offs - items[res].Size;
			}
			Position = res;

			return (int)(addr - offs);
		}

		public long CalculatePageByte(int page)
		{
			int i, pageSum;
			long byteSum;
			pageSum = 0;
			byteSum = 0;
			for (i = 0; i < items.Length; i++)
			{
				byteSum += items[i].Size;
				pageSum += items[i].PagesCountEst;
				// Stops in the chapter holding the page; the remainder is converted to bytes. Page
				// counts 3 and 5 with sizes 100 and 200: page 4 gives 100 + 1 * BytesPerPage.
				if (pageSum > page)
				{
					byteSum -= items[i].Size;
					pageSum -= items[i].PagesCountEst;
					break;
				}
			}
			return ((page - pageSum) * EPubConst.BytesPerPage) + byteSum;
		}

		public long CalculatePercentByte(float percent)
		{
			// percent is a fraction: 0.5 with TotalBytes 1000 gives 500.
			return (long)(percent * TotalBytes);
		}

		public EpubPosition GetPositionForPage(int page, int bytesPerPage)
		{
			int i;
			long byteSum;
			int pageSum;
			pageSum = 0;
			byteSum = 0;
			for (i = 0; i < items.Length; i++)
			{
				byteSum += items[i].Size;
				pageSum += items[i].PagesCountEst;
				if (pageSum > page)
				{
					byteSum -= items[i].Size;
					pageSum -= items[i].PagesCountEst;
					break; 
				}
			}
			// Same walk as CalculatePageByte, returning the chapter index and an offset in the
			// given bytes per page instead of an absolute byte.
			int offset = (page - pageSum) * bytesPerPage;
			return new EpubPosition() { ChapterIndex = (Int16)i, ChapterOffset = offset };
		}

		public void RemoveEntry(SpineEntry entry)
		{
			// Removes the first entry equal to the argument; position is not adjusted.
			List<SpineEntry> l = items.ToList();
			l.Remove(entry);
			items = l.ToArray();
		}
	}
}
