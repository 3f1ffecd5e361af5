namespace Ralmetra.Core.Comm.Packets
{
    /// <summary>
    /// Stands for a server in maintenance (HTTP 555): an error reply whose text is the body of
    /// the HTTP answer.
    /// </summary>
    public class MaintenanceResponse : ErrorResponse
    {
        public string Message { get; private set; }

        public MaintenanceResponse(string message) : base(Enums.Errors.ERR_MAINTENANCE)
        {
            Message = message;
        }
    }
}
