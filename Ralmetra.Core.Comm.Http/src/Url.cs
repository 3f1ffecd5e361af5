namespace Ralmetra.Core.Comm.Http
{
    /// <summary>
    /// A request address as the reader's browser asked for it (path and query).
    /// </summary>
    public class Url
    {
        private readonly string url;

        public Url(string url)
        {
            this.url = url;
        }

        public override string ToString()
        {
            return url;
        }
    }
}
