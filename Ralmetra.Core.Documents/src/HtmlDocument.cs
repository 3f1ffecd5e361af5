/*
 * Serializable containers for a parsed HTML page: body text, CSS references, header chunks from
 * the Majestic12 parser, named anchors with file positions, and a word count. The lists start
 * empty and can be replaced only from inside the class.
 */
using System;
using System.Collections.Generic;
using Majestic12;

namespace Ralmetra.Core.Documents
{
	[Serializable]
	public class HtmlAnchor
	{
		public string Id;
		public long FilePos;

		public HtmlAnchor (string id, long filepos)
		{
			this.Id = id;
			this.FilePos = filepos;
		}
	}

	[Serializable]
	public class HtmlDocument
	{
		public List<string> CSSReferences {
			get;
			protected set;
		}

		public List<HTMLchunk> Headers {
			get;
			protected set;
		}

		public List<HtmlAnchor> Anchors {
			get;
			protected set;
		}

		public string Body {
			get;
			set;
		}

		public int WordsCount = 0;

		public HtmlDocument ()
		{
			CSSReferences = new List<string> ();
			Headers = new List<HTMLchunk> ();
			Anchors = new List<HtmlAnchor> ();
		}
	}
}
