/*
 * Exception for failed host name resolution, with a message that can name the server and add a
 * detail after a dash, as in "dns name {server} not found - {detail}".
 */
namespace Ralmetra.Core.Comm.Exceptions
{
    /// <summary>
    /// Sygnalizuje błąd rozwiązywania nazwy hosta
    /// </summary>
    public class DnsException : ProtocolException
    {
        public DnsException() : base("dns failed") { }

        public DnsException(string server)
            : base(string.Format("dns name {0} not found", server))
        {

        }
        public DnsException(string server, string message)
            : base(string.Format("dns name {0} not found - {1}", server, message))
        {

        }
    }
}
