using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.UsbCommon
{
  /// <summary>
  /// Kindle device in File Access mode
  /// </summary>
  public interface IMountedDevice : IDisposable
  {
    /// <summary>
    /// Device identifier; it may change after UpdateUsingUserSerial.
    /// </summary>
    string Pid { get; }
    bool IsSerialEnteredManually { get; }
    KindleType Type { get; }

    /// <summary>
    /// Update device info using user serial
    /// </summary>
    /// <param name="serial">user serial</param>
    void UpdateUsingUserSerial(string serial);

    /// <summary>
    /// Collect statistics about reading all Ralmetra books
    /// </summary>
    /// <returns>Read list</returns>
    Task<ReadLocation[]> CollectReadingStats(IFileFilter filter = null);
    
    /// <summary>
    /// Collect info about books on device with Ralmetra watermark
    /// </summary>
    /// <returns>Deprecated</returns>
    Task<IEnumerable<DeviceBookMeta>> CollectRalmetraBooksOnDevice();

    /// <summary>
    /// Update license expiration for ralmetra books
    /// </summary>
    Task UpdateLicenseExpiration(DateTime expiration, long[] bookIds);
    
    /// <summary>
    /// Delete ralmetra books using ids.
    /// </summary>
    Task DeleteBooksFromDevice(IEnumerable<long> bookIds);

    /// <summary>
    /// Copy file to kindle device
    /// </summary>
    /// <param name="bookContent">Stream of book to copy to Kindle</param>
    /// <param name="bookId">Book id</param>
    void CopyToKindle(Stream bookContent, long bookId);

    /// <summary>
    /// Try read Kindle id from main directory of Kindle
    /// </summary>
    Optional.Option<string> TryReadKindleIdFromFile();
    
    /// <summary>
    /// Save new kindle id to kindle device
    /// </summary>
    void SaveKindleIdToFile(string kindleId);
  }
}
