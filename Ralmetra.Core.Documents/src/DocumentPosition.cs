/*
 * Holds a reading position as inner file name, percentage, byte offset, Fp and spine index; the
 * constructor sets the three numeric fields to -1 until they are assigned, and ToString prints a
 * null file as "NULL".
 */
using System;

namespace Ralmetra.Core.Documents
{
	public class DocumentPosition: IDocumentPosition
	{
		#region IDocumentPosition implementation

		public string InnerFile {
			get;
			set;
		}

		public double PercentPos {
			get;
			set;
		}

		public long BytePos {
			get;
			set;
		}

		public string Fp {
			get;
			set;
		}

		public int SpinePosition {
			get;
			set;
		}
		#endregion

		public DocumentPosition ()
		{
			BytePos = -1;
			PercentPos = -1;
			SpinePosition = -1;
		}

		public override string ToString ()
		{
			return string.Format ("Doc:{0} %:{1} Byte:{2} Fp:{3} SpinePos:{4}", InnerFile ?? "NULL", PercentPos, BytePos, Fp ?? "", SpinePosition);
		}
	}
}
