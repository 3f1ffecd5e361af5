namespace Ralmetra.Exceptions
{
    /// <summary>
    /// Reported when a screen gets a platform callback while the UI framework is not initialized.
    /// </summary>
    public class FormsNotInitializedException : Exception
    {
    }
}
