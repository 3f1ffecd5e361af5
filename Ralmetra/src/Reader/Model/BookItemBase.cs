/*
 * Shared book data for list and detail models, with a constructor and a method that copy fields
 * from another instance.
 */
namespace Ralmetra.Reader.Model
{
	public class BookItemBase
	{
		public BookItemBase()
		{
			IsBought = false;
		}

		public BookItemBase(BookItemBase book)
		{
			CopyDataFrom(book);
		}

		/// <summary>
		/// Copies seven fields from book; IsPart is not among them and keeps its current value. A
		/// null book throws.
		/// </summary>
		public void CopyDataFrom(BookItemBase book)
		{
			Id = book.Id;
			DownloadProgress = book.DownloadProgress;
			Title = book.Title;
			Author = book.Author;
			Cover = book.Cover;
			IsUnlimitedAvailable = book.IsUnlimitedAvailable;
			IsBought = book.IsBought;
		}

		public long Id { get; set; }

		public bool IsPart { get; set; }

		public float DownloadProgress { get; set; }

		public string Title { get; set; }

		public string Author { get; set; }

		public bool IsUnlimitedAvailable { get; set; }

		public bool IsBought { get; set; }

		private string _cover;

		public string Cover
		{
			get
			{
				return _cover;
			}
			set
			{
				_cover = value;
			}
		}

		/// <summary>
		/// Never returns null: a null or empty Cover becomes string.Empty.
		/// </summary>
		public string CoverNotEmpty
		{
			get
			{
				if (!string.IsNullOrEmpty(Cover))
				{
					return Cover;
				}
				return string.Empty;
			}
		}
	}
}
