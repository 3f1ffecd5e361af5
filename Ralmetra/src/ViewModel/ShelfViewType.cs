/*
 * Lists two shelf view modes, stored as a byte.
 */
namespace Ralmetra.ViewModel
{
	public enum ShelfViewType : byte {
		/// <summary>
		/// Starting at 1 leaves a default zero outside the named values.
		/// </summary>
		Basic = 1,
		Edit = 2,
	}
}
