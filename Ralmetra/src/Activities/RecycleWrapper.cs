/*
 * Runs one device-recycle request at a time through UnlimitedSvcClient. Start begins the request.
 * The client's success, error and server-error callbacks either pass the outcome to a subscribed
 * handler field or, when none is set, store it as a Result that LastResult returns once. Every
 * callback clears the running flag, so Start can be called again.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.UnlimitedMgmt;
using System;

namespace Ralmetra.Activities
{
	public class RecycleWrapper
	{
		private UnlimitedSvcClient _recycleClient;
		private bool _isRunning;
		private Result _lastResult;

		/// <summary>
		/// Reading consumes the stored result: a second read returns null until another callback
		/// stores one.
		/// </summary>
		public Result LastResult
		{
			get
			{
				var result = _lastResult;
				_lastResult = null;
				return result;
			}
		}

		public bool IsRunning
		{
			get
			{
				return _isRunning;
			}
		}

		public RecycleWrapper()
		{
			// The handlers are wired once, in the constructor, and serve every later Start.
			_recycleClient = new UnlimitedSvcClient(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
			_recycleClient.OnDeviceRecycled += new Action<RecycleResponse>(OnDeviceRecycled);
			_recycleClient.OnError += new Action<Exception>(OnError);
			_recycleClient.OnServerError += new Action<Exception>(OnServerError);
		}

		/// <summary>
		/// When set, success goes only to this handler and LastResult stays empty.
		/// </summary>
		public EventHandler<RecycleResponse> Recycled;

		/// <summary>
		/// Server errors go to ErrorFromServerHandler, not to Error; without it they become a
		/// failed Result.
		/// </summary>
		private void OnServerError(Exception error)
		{
			if (ErrorFromServerHandler != null)
			{
				ErrorFromServerHandler(this, error);
			}
			else
			{
				_lastResult = new Result
				{
					Error = error,
					Succeed = false,
				};
			}

			_isRunning = false;
		}

		public EventHandler<Exception> Error;
		private void OnError(Exception error)
		{
			if (Error != null)
			{
				Error(this, error);
			}
			else
			{
				_lastResult = new Result
				{
					Error = error,
					Succeed = false,
				};
			}

			_isRunning = false;
		}

		public EventHandler<Exception> ErrorFromServerHandler;

		private void OnDeviceRecycled(RecycleResponse response)
		{
			if (Recycled != null)
			{
				Recycled(this, response);
			}
			else
			{
				_lastResult = new Result
				{
					Succeed = true,
					Response = response,
				};
			}

			_isRunning = false;
		}

		/// <summary>
		/// Example: Start returns true, then a second Start before any callback returns false.
		/// After a callback it returns true again.
		/// </summary>
		public bool Start()
		{
			if (IsRunning)
			{
				return false;
			}

			// Set before BeginRecycleDevice, so a callback that clears it is not overwritten
			// afterwards.
			_isRunning = true;
			_lastResult = null;
			_recycleClient.BeginRecycleDevice();
			return true;
		}

		public class Result
		{
			public bool Succeed { get; set; }
			public RecycleResponse Response { get; set; }
			public Exception Error { get; set; }
		}
	}
}
