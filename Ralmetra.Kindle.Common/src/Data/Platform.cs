namespace Ralmetra.Kindle.Common.Data
{
    /// <summary>The system the desktop program runs on; its name goes into the app version sent to the server.</summary>
    public enum Platform
    {
        MacOs,
        Windows
    }
}
