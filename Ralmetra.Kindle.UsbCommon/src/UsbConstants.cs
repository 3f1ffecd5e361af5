namespace Ralmetra.Kindle.UsbCommon
{
  public static class UsbConstants
  {
    /// <summary>
    /// Path to directory on Kindle device with all books.
    /// </summary>
    public const string KindleDocumentsDir = "documents";
    
    /// <summary>
    /// Path to file with Kindle id
    /// </summary>
    public const string KindleIdFile = "ralmetra_settings.dat";

    /// <summary>
    /// Length in characters that a Kindle id is expected to have.
    /// </summary>
    public const int ExpectedKindleIdLength = 16;
  }
}
