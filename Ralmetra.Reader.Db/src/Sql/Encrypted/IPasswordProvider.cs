/*
 * Declares a provider of two byte-array components. The internal extension declares its own
 * ComponentOne and ComponentTwo, which hide the inherited ones. It also adds settable diff arrays
 * and FixDeviceCode, which takes an old activation code.
 */
namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    public interface IPasswordProvider
    {
		byte[] ComponentOne { get;}
		byte[] ComponentTwo { get; }
	};

	internal interface IPasswordProviderInternal : IPasswordProvider
	{
		byte[] ComponentOne { get;}
		byte[] ComponentTwo { get; }

		byte[] ComponentOneDiff { set; get; }
		byte[] ComponentTwoDiff { set; get; }

		void FixDeviceCode(string oldActivationCode);
	}
}
