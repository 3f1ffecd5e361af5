namespace Ralmetra.Exceptions
{
    /// <summary>
    /// Wraps a failure of the publication remove workflow for the error report.
    /// </summary>
    public class PublicationRemoveWorkflowException : Exception
    {
        public PublicationRemoveWorkflowException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
