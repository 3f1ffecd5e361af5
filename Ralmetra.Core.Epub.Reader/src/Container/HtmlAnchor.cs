/*
 * Pairs an HTML element id with a character position in its file; two anchors are equal only when
 * both the id and the position match.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class HtmlAnchor
    {
        public String Id { get; private set; }
        public Int32 FilePosition { get; set; }

        public HtmlAnchor(String id)
        {
            // Null or empty ids are rejected, and Id is set only here, so GetHashCode can always
            // call Id.GetHashCode.
            if (String.IsNullOrEmpty(id)) throw new ArgumentException();
            Id= id;
        }

        public override String ToString()
        {
            return String.Format("id={0},fp={1}", Id, FilePosition);
        }

        public override bool Equals(Object obj)
        {
            var objAnchor = obj as HtmlAnchor;
            if (objAnchor == null)
                return false;

            return (objAnchor.Id == Id && objAnchor.FilePosition == FilePosition);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() + FilePosition;
        }

    }
}
