using System;
using System.IO;

namespace Ralmetra.Kindle.UsbCommon
{
  /// <summary>
  /// General facade for Kindle device. It could be MTP or File Access device. 
  /// </summary>
  public interface IUsbDevice : IDisposable
  {
    /// <summary>
    /// Device identifier; UpdateUsingUserSerial may change it.
    /// </summary>
    string Pid { get; }
    
    /// <summary>
    /// Is serial information entered manually
    /// </summary>
    bool IsSerialEnteredManually { get; }

    KindleType Type { get; }
    
    /// <summary>
    /// Fix Pid when it is necessary.
    /// </summary>
    void UpdateUsingUserSerial(string serial);
    
    /// <summary>
    /// Check if device contains directory in specific path 
    /// </summary>
    /// <param name="directoryPath">Path to directory which checks</param>
    /// <returns>True if directory exists, false otherwise</returns>
    bool CheckDirectoryExists(string directoryPath);
    
    /// <summary>
    /// Check if device contains file in specific path 
    /// </summary>
    /// <param name="filePath">Path to file which checks</param>
    /// <returns>True if file exists, false otherwise</returns>
    bool CheckFileExists(string filePath);
    
    /// <summary>
    /// Create empty directory in specific path.
    /// </summary>
    /// <param name="directoryPath">Path of directory</param>
    void CreateDirectory(string directoryPath);
    
    /// <summary>
    /// Load all books' bytes from device. For usb file access device it can be slow (~100ms per file +).
    /// </summary>
    /// <param name="directoryPath">Directory path in whom you want find files</param>
    /// <returns>List of paths to files</returns>
    string[] EnumerateFiles(string directoryPath);
    
    /// <summary>
    /// Load all books' bytes from device. For usb file access device it can be slow (~100ms per file +).
    /// </summary>
    /// <param name="directoryPath">Directory path in whom you want find files</param>
    /// <param name="searchPattern">Pattern to filter results</param>
    /// <returns>List of paths to files</returns>
    string[] EnumerateFiles(string directoryPath, string searchPattern);

    /// <param name="filePath">File path</param>
    DeviceFileInfo GetFileInfo(string filePath);
    
    /// <summary>
    /// Path is relative to the device root, as with the other file members.
    /// </summary>
    void DeleteFile(string filePath);

    /// <summary>
    /// Save stream to file on Kindle
    /// </summary>
    void SaveFile(Stream stream, string filePath);
    
    /// <summary>
    /// The caller owns the returned stream and must dispose it, as EncryptedRalmetraFile does with
    /// using.
    /// </summary>
    Stream OpenFile(string filePath);
  }
}
