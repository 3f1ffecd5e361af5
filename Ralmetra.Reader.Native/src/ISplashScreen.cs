/*
 * Splash-screen contract for startup: show or hide it, report progress and messages, and ask a
 * yes/no question.
 */
namespace Ralmetra.Reader.Native  
{
	public interface ISplashScreen
	{
		string CoreVersion { set; }
		bool showDialog(string message);
		void show();
		void hide();
		void updateProgress(string msg, int progress);
		void showStartupErrorMessage(string message);
		void showMainMessage(string msg);
	}
}
