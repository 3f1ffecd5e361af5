namespace Ralmetra.Kindle.Common.Data
{
    /// <summary>Countries the desktop program serves; stored in the database by ISO code.</summary>
    public enum Country
    {
        Poland,
        Germany
    }
}
