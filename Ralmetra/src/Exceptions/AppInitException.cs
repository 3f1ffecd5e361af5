namespace Ralmetra.Exceptions
{
    /// <summary>
    /// Wraps a failure of the app's initialization for the error report.
    /// </summary>
    public class AppInitException : Exception
    {
        public AppInitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
