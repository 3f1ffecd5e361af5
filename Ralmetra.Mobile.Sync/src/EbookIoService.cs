using System.IO.Compression;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// An e-book file opens when it reads as an EPUB package (a zip holding META-INF/container.xml),
/// through the decrypting stream when the e-book has a key.
/// </summary>
public class EbookIoService : IEbookIoService
{
    private const int BufferSize = 4096;
    private const string ContainerEntry = "META-INF/container.xml";

    public bool CanBeOpened(IEbook ebook, string path)
    {
        if (ebook == null)
        {
            throw new ArgumentNullException(nameof(ebook));
        }

        try
        {
            using var stream = ebook.Key.Match(key =>
            {
                var decrypting = new DecryptingStream(key.Key, BufferSize);
                decrypting.open(path);
                return (Stream)decrypting;
            }, () => File.OpenRead(path));
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
            return zip.GetEntry(ContainerEntry) != null;
        }
        catch (Exception e)
        {
            this.LogWarning($"{nameof(CanBeOpened)} {path}: {e.Message}");
            return false;
        }
    }
}
