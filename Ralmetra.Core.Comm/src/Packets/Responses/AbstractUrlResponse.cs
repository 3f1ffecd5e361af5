using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Dictionary response that gives an address to download from and the size of the download.
    /// Subclasses add their own entries, which they may name with their own enums.
    /// </summary>
    public abstract class AbstractUrlResponse : AbstractDictionaryPacket
    {
        private enum UrlFields : ushort
        {
            Url = 90,
            DownloadSize = 91
        }

        protected AbstractUrlResponse() { }

        protected AbstractUrlResponse(BinaryReader reader) : base(reader) { }

        public string Url
        {
            get { return GetString((ushort)UrlFields.Url); }
            set { PutString((ushort)UrlFields.Url, value); }
        }

        public long DownloadSize
        {
            get { return GetLong((ushort)UrlFields.DownloadSize); }
            set { PutLong((ushort)UrlFields.DownloadSize, value); }
        }
    }
}
