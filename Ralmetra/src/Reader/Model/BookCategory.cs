/*
 * A catalogue category that pairs a numeric id with a display name.
 */
namespace Ralmetra.Reader.Model
{
	public class BookCategory
	{
		public string Name { get; set; }

		public long Id { get; set; }

		/// <summary>
		/// Returns Name, so lists that call ToString show the name; the result is null if Name was
		/// never set.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
