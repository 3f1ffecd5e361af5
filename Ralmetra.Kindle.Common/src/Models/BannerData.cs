namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>A promotional banner of the main window: its image and the page a click opens.</summary>
    public sealed class BannerData
    {
        public string TargetUrl { get; set; }

        public byte[] ImageData { get; set; }
    }
}
