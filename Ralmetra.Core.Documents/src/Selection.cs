/*
 * A highlight given both as text offsets, which HighlightRepo compares for ranges, and as node
 * positions, of which it matches StartNode by file position.
 */
namespace Ralmetra.Core.Documents
{
	public class Selection
	{
		public TextPosition Start{get;set;}
		public TextPosition End{get;set;}
		public NodePosition StartNode{get; set;}
		public NodePosition EndNode{get; set;}

		public Selection(TextPosition start, TextPosition end, NodePosition startNode, NodePosition endNode){
			Start = start;
			End = end;
			StartNode = startNode;
			EndNode = endNode;
		}
	}
}
