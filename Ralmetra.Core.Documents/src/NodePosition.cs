/*
 * Pairs a file position with a character offset; a Selection holds one for each end.
 */
namespace Ralmetra.Core.Documents
{
	public class NodePosition
	{
		public long FilePos {
			get;
			set;
		}

		public long CharOffset{get;set;}

		public NodePosition(long filePos, long charOffset){
			FilePos = filePos;
			CharOffset = charOffset;
		}
	}
}
