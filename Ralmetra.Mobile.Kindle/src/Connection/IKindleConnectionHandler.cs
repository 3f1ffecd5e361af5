/*
 * Contract for a one-time start-up hook of Kindle connection handling.
 */
namespace Ralmetra.Mobile.Kindle.Connection
{
	public interface IKindleConnectionHandler
	{
		void Init();
	}
}
