/*
 * Supplies a byte key. ProvideKey yields an Option, so no key is possible, while GenerateNewKey
 * returns a plain array.
 */
using Optional;
namespace Ralmetra.Mobile.Db.DataAccess
{
	public interface IKeyProvider
	{
		Option<byte[]> ProvideKey(bool reportRead = false);

		byte[] GenerateNewKey();
	}
}
