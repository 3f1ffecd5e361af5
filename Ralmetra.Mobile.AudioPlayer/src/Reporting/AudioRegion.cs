/*
 * Holds a version id, a start and end position and a file index as plain settable properties, and
 * formats all four into one readable string.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public class AudioRegion
    {
        public Int64 VersionId { set; get; }
        public Int32 StartPosition { set; get; }
        public Int32 EndPosition { set; get; }
        public Int32 FileIndex { set; get; }

        public override string ToString()
        {
            return string.Format("VersionId:{0}, StartPosition:{1}, EndPosition:{2}, FileIndex:{3}", VersionId, StartPosition, EndPosition, FileIndex);
        }
    }
}
