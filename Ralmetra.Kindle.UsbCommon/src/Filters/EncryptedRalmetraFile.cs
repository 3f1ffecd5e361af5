/*
 * Accepts a device file only when it has a .azw, .azw3 or .mobi extension and its loaded MOBI
 * header carries both the Ralmetra watermark tag and a book id. Any exception while opening or
 * parsing is logged and treated as a rejection.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Ralmetra.Core.MobiSlim;
using Ralmetra.Kindle.UsbCommon.Extensions;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.UsbCommon.Filters
{
  /// <summary>
  /// Filter for all Ralmetra files on Kindle
  /// </summary>
  public sealed class EncryptedRalmetraFile : IFileFilter
  {
    private static readonly List<string> AcceptedExtensions = new List<string>(3) { ".azw", ".azw3", ".mobi" };

    private readonly IUsbDevice _usbDevice;

    /// <summary>
    /// Constructor
    /// </summary>
    public EncryptedRalmetraFile(IUsbDevice usbDevice)
    {
      _usbDevice = usbDevice;
    }

    async Task<bool> IFileFilter.AcceptAsync(string fullPath)
    {
      if (string.IsNullOrEmpty(fullPath))
      {
        return false;
      }

      // ToLower lets "BOOK.MOBI" match; a path without an extension gives an empty string, which
      // is rejected.
      string fileExt = Path.GetExtension(fullPath).ToLower();
      if (!AcceptedExtensions.Contains(fileExt))
      {
        return false;
      }

      try
      {
        // The stream is disposed when the check finishes, even if loading throws.
        using (var fileStream = _usbDevice.OpenFile(fullPath))
        {
          var mobiFile = await SlimMobiFile.LoadAsync(fileStream);

          return mobiFile.HasRalmetraWatermarkTag() && mobiFile.HasRalmetraBookId();
        }
      }
      catch (System.Exception e)
      {
        this.LogError($"AcceptAsync exception for file \"{fullPath}\"", e);

        return false;
      }
    }
  }
}
