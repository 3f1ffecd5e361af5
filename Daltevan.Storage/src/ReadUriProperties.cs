namespace Daltevan.Storage
{
    /// <summary>
    /// What a read URI of a file is made with (StorageMeta.CreateUri).
    /// </summary>
    public class ReadUriProperties
    {
    }
}
