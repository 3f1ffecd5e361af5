/*
 * Reads MOBI header data for Kindle checks: it detects the KF8 format from header versions, reads
 * the Ralmetra book id and checks for the watermark tag.
 */
using System;

using Ralmetra.Core.MobiSlim;

using Optional;

namespace Ralmetra.Kindle.UsbCommon.Extensions
{
  public static class SlimMobiFileExtensions
  {
    private const int Kf8HeaderVersion = 8;

    public static bool IsKf8(this SlimMobiFile book)
    {
      if (book == null)
      {
        throw new ArgumentNullException("book");
      }

      // The book is KF8 if the primary header version is 8, or if a secondary header exists with
      // version 8; && binds tighter than ||.
      return book.PrimaryHeader.Version == Kf8HeaderVersion || book.SecondaryHeader != null && book.SecondaryHeader.Version == Kf8HeaderVersion;
    }

    public static Option<long> GetRalmetraBookId(this SlimMobiFile mobiFile)
    {
      if (mobiFile == null)
      {
        throw new ArgumentNullException("mobiFile");
      }

      // A null primary header and a book id without a value both give None.
      return mobiFile.PrimaryHeader.SomeNotNull()
        .FlatMap(x => x.RalmetraBookId.ToOption());
    }

    /// <summary>
    /// Unlike the other extensions this has no own null check; a null file still throws from
    /// GetRalmetraBookId.
    /// </summary>
    public static bool HasRalmetraBookId(this SlimMobiFile mobiFile)
    {
      return mobiFile.GetRalmetraBookId().HasValue;
    }

    public static bool HasRalmetraWatermarkTag(this SlimMobiFile mobiFile)
    {
      if (mobiFile == null)
      {
        throw new ArgumentNullException("mobiFile");
      }

      // A null primary header counts as having no watermark tag.
      return mobiFile.PrimaryHeader.SomeNotNull()
        .Map(x => x.HasRalmetraWmTag)
        .ValueOr(false);
    }
  }
}
