namespace Ralmetra.Viewer.Font.TTF
{
    /// <summary>
    /// Name and style data read from one font file: the family, subfamily and full name of the name
    /// table and the bold/italic bits of the head table (null when the file has no head table).
    /// </summary>
    public class TtfMeta
    {
        public string FullPath { get; set; }

        public bool HasValidHeader { get; set; }

        public bool HasHeadTable { get; set; }

        public bool HasNameTable { get; set; }

        public string FontFamily { get; set; }

        public string FontSubfamily { get; set; }

        public string FontName { get; set; }

        public bool? IsBold { get; set; }

        public bool? IsItalic { get; set; }

        public bool HasAllSupportedTables => HasHeadTable && HasNameTable;
    }
}
