using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// A user file sent by the server: the compression mode, then the file.
    /// </summary>
    public class ImportUserFileResp : AbstractStreamResponse
    {
        public ImportUserFileResp()
        {
            Type = (short)Enums.Commands.IMPORT_USER_FILE_OK;
        }

        internal ImportUserFileResp(BinaryReader reader) : base(reader)
        {
        }
    }
}
