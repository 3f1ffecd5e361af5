/*
 * Book data for a detail view, adding price, publisher, description, format and download state to
 * the shared book fields.
 */
namespace Ralmetra.Reader.Model
{
	public class BookDetails : BookItemBase
	{
		public decimal? Price { get; set; }

		public string PriceStr { get; set; }

		public int? Points { get; set; }

		public decimal? BuyNow { get; set; }

		public string Publisher { get; set; }

		public string Seller { get; set; }

		public string Category { get; set; }

		public string Language { get; set; }

		public string Format { get; set; }

		public string DescrptionTitle { get; set; }

		public string Description { get; set; }

		public string DescriptionIphone { get; set; }

		public bool IsNew { get; set; }

		public bool HasSample { get; set; }

		public bool IsDownloaded { get; set; }

		public bool IsSampleDownloaded { get; set; }

		public long SampleId { get; set; }

		public BookDetails()
		{

		}

		/// <summary>
		/// Only the base fields are copied from b; every detail property here keeps its default
		/// until set.
		/// </summary>
		public BookDetails(BookItemBase b) : base(b)
		{
		}
	}
}
