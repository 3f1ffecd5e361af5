using System;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Activities.Interfaces
{
	/// <summary>
	/// The older app's activity as the services see it (BaseActivity.CurrentActivity): the dialog host of
	/// IBaseActivity, the older app's application object and a way to run work on its UI thread.
	/// </summary>
	public interface IRalmetraActivity : IBaseActivity
	{
		RalmetraApplication RalmetraApplication { get; }

		void RunOnUiThread(Action action);
	}
}
