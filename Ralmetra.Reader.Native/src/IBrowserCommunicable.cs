/*
 * Contract for an embedded browser view: the host answers URL requests through OnURLRequested,
 * loads pages, runs script and resizes the view.
 */
using System;

using Ralmetra.Core.Comm.Http;

namespace Ralmetra.Reader.Native
{
	public interface IBrowserCommunicable
	{
		Func<string, MemHttpResponse> OnURLRequested { set; }

		void LoadUrl(string url);
		event System.Action LoadingFinished;

		void Eval(string str);

        string EvalWithResult(string str);

		void Resize(int width, int height);
		void SynchronousResize(int width, int height);
	}
}
