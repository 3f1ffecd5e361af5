/*
 * Declares QuitAppResult, an empty AEventResult subclass, and QuitException, an empty Exception
 * subclass.
 */
using System;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.Db;


namespace Ralmetra.Reader.ControlFlow.Events
{
	public class QuitAppResult : AEventResult
	{


	}

	public class QuitException : System.Exception
	{

	}
}
