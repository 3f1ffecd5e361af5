namespace Ralmetra.Mobile.Common.Sync
{
    /// <summary>
    /// Outcome of a sign-in or sign-up: whether it succeeded and the server's message, if any.
    /// </summary>
    public class ActivationResult
    {
        public ActivationResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }
}
