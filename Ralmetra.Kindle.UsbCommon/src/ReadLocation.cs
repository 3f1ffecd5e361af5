/*
 * Holds one book's reading position as read from its metadata file. The processors fill in the
 * file names and points, and MountedDevice copies the result with the book id attached.
 */
namespace Ralmetra.Kindle.UsbCommon
{
	public class ReadLocation
	{
		public ReadLocation()
		{

		}

		public ReadLocation(ReadLocation readLocation, long id)
		{
			EbookFileName = readLocation.EbookFileName;
			MetaFileName = readLocation.MetaFileName;
			FurthestReadingPoint = readLocation.FurthestReadingPoint;
			LastReadingPoint = readLocation.LastReadingPoint;
			RalmetraBookId = id;
		}

		public string EbookFileName { get; internal set; }

		public string MetaFileName { get; internal set; }

		public long FurthestReadingPoint { get; internal set; }

		public long LastReadingPoint { get; internal set; }

		/// <summary>
		/// Set only by the copy constructor. Locations straight from a processor leave it null.
		/// </summary>
		public long? RalmetraBookId { get; internal set; }
	}
}
