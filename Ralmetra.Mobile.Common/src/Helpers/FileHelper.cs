using System.IO;

namespace Ralmetra.Mobile.Common.Helpers
{
    /// <summary>
    /// File operations that work where a plain move between folders is refused by the system.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Moves a file by copying its content through streams to the destination (which is
        /// overwritten), then deleting the source.
        /// </summary>
        public static void MoveFileWithStreams(string sourcePath, string destinationPath)
        {
            CopyFileWithStreams(sourcePath, destinationPath);
            File.Delete(sourcePath);
        }

        /// <summary>
        /// Copies a file by copying its content through streams to the destination (which is
        /// overwritten); the source stays.
        /// </summary>
        public static void CopyFileWithStreams(string sourcePath, string destinationPath)
        {
            using (var source = File.OpenRead(sourcePath))
            using (var destination = File.Create(destinationPath))
            {
                source.CopyTo(destination);
            }
        }
    }
}
