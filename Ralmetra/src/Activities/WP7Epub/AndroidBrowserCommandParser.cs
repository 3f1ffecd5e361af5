/*
 * Runs a localhost HTTP server that page JavaScript uses to talk to the app, and turns what the
 * page sends into typed events. StartServer picks a random port, starts the HttpListener and
 * confirms it with a self-request. ListenerProc re-arms the accept and hands each request to
 * ProcessClient. A msg request carries a command string to the base parser, and the parser extends
 * that handling through InterpretCommand. A wait request is parked as waitCtx until ExecuteJs
 * writes a script into its response. waitLock guards waitCtx and the disposed flag, and it is also
 * the monitor that ExecuteJs waits on and ProcessClient pulses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Utils.Diag;
using HttpListener = System.Net.HttpListener;

namespace Ralmetra.Activities.WP7Epub
{
	using Log = Ralmetra.Core.Utils.Diag.Log;

	public class AndroidBrowserCommandParser : BrowserCommandParser
	{
		#region constants
		/// <summary>
		/// StartServer returns these sentinel ports instead of a real one: -2 once disposed, and -1
		/// when no server could be confirmed.
		/// </summary>
		internal const int DISPOSED_PORT = -2;
		internal const int SERVER_START_FAILURE = -1;
		const int MAX_RETRIES = 5;

		/// <summary>
		/// Attempt counter: set to -1 when a retry loop starts and raised once per attempt. After
		/// the retries run out it stays at MAX_RETRIES, so every later StartServer call returns at
		/// once.
		/// </summary>
		private int startServerCount;

		/// <summary>
		/// ProcessClient dispatches on these query-string keys: a self-test number, a command from
		/// the page, and a long-poll request waiting for script.
		/// </summary>
		const string QUERY_TEST = "test";
		const string QUERY_CALLBACK = "msg";
		const string QUERY_WAIT = "wait";

		/// <summary>
		/// InterpretCommand handles these command names after the base parser declines them; the
		/// ARG_ constants below are keys into the parsed argument map.
		/// </summary>
		const string COMMAND_URL_CLICK = "url-from-location";
		const string COMMAND_IMAGE_CLICK = "image-from-location";
		const string COMMAND_SELECTION_CHANGED = "selection-changed";
		const string COMMAND_SELECTED_TEXT = "selected-text";
		const string COMMAND_HIGHLIGHTED_COUNT = "highlighted-count";
		const string COMMAND_VISIBLE_RANGE = "visible-range";

		const string ARG_HREF = "href";
		const string ARG_IMAGE_SOURCE = "src";
		const string ARG_FOUND = "found";
		const string ARG_X = "x";
		const string ARG_Y = "y";
		const string ARG_ID = "id";
		const string ARG_COUNT = "count";
		const string ARG_TOKEN = "token";
		const string ARG_FIRST = "first";
		const string ARG_LAST = "last";
		#endregion

		#region events
		/// <summary>
		/// Link and image handlers receive the found flag, x, y and the href or src; the last value
		/// is null when the map lacks that key.
		/// </summary>
		public event Action<bool, int, int, string> OnLinkClicked;
		public event Action<bool, int, int, string> OnImageDoubleClicked;
		public event Action<string> OnSelectionChanged;
		public event Action<int, string> OnTextSelected;
		public event Action<int> OnHighlightedCount;
		public event Action<string, int, int> OnVisibleRange;
		#endregion
		/// <summary>
		/// Holds at most one parked wait request and is owned under waitLock. ExecuteJs takes it
		/// and sets the field back to null, so each wait request carries one script.
		/// </summary>
		private HttpListenerContext waitCtx;
		internal AndroidBrowserCommandParser()
		{
			// ServerPort stays -1 until StartServer confirms a listener.
			ServerPort = SERVER_START_FAILURE;
		}
		public int ServerPort
		{
			get;
			private set;
		}

		#region server init process and server ifrastructure managment
		private HttpListener listener = new HttpListener();
		private readonly Object startLock = new Object();

		private bool disposed;
		private readonly Object waitLock = new Object();

		/// <summary>
		/// Returns a confirmed port or a sentinel. If the current port still passes the self-test,
		/// the loop never runs and the same port comes back. Repeated calls therefore act as a
		/// health check that rebuilds the listener only when the check fails.
		/// </summary>
		public int StartServer()
		{
			lock(waitLock)
			{
				if(disposed)
					return DISPOSED_PORT;
			}

			lock (startLock)
			{
				// Reached only after an earlier call used up its retries; by then ServerPort is
				// -1.
				if (startServerCount == MAX_RETRIES)
				{
					Log.Warning(this, "max failure count reached, will not try to start server again");
					return ServerPort;
				}
				int port = ServerPort;
				// Starting at -1 makes the first attempt log 0/5. CheckServerOk runs before each
				// counter check, so every freshly bound listener is self-tested before another
				// attempt is made.
				startServerCount = SERVER_START_FAILURE;
				while (!CheckServerOk(port) && startServerCount < MAX_RETRIES)
				{
					startServerCount++;
					Log.Warning(this, "attempt to start server, {0}/{1}", this.startServerCount, MAX_RETRIES);
					// Dispose may run on another thread between attempts; checking here stops
					// retrying on a disposed parser.
					lock(waitLock) {
						if(disposed)
							return DISPOSED_PORT;
					}
					try
					{
						// The same listener is reused, so it is stopped and its prefixes are
						// cleared before binding a new port.
						if (listener.IsListening)
						{
							listener.Stop();
						}
						listener.Prefixes.Clear();
						// Next(40000) + 10000 gives a port from 10000 to 49999. A busy port makes
						// Start throw, and the next attempt draws another port.
						port = new Random((int)DateTime.Now.Ticks).Next(40000) + 10000;
						// Both host spellings are registered so the page can reach the server
						// through either one.
						listener.Prefixes.Add(String.Format("http://localhost:{0}/", port));
						listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
						listener.Start();
						// Arms the first asynchronous accept; ListenerProc re-arms after each
						// request.
						listener.BeginGetContext(ListenerProc, null);
					}
					catch (IOException e)
					{
						Log.Warning(this, "server setup failed [IO]: {0}", e);
						// will try again until success or max retries
					}
					catch (System.Net.Sockets.SocketException e)
					{
						Log.Warning(this, "server setup failed [Socket]: {0}", e);
						// will try again until success or max retries
					}
					catch (HttpListenerException e) {
						Log.Warning(this, "server setup failed [HttpListener]: {0}", e);
						// will try again until success or max retries
					}
					if(startServerCount > 0)
						Thread.Sleep(25); // pozwalamy odetchnac wszystkim procesom za wyjatkiem bieżącego
				}
				// in this point server started or we have reached max failure count
				if(startServerCount == MAX_RETRIES)
				{
					// The port from the last attempt is discarded and -1 becomes ServerPort.
					port = SERVER_START_FAILURE;
				} else {
					// Resets the counter to 0 on success, so a later call does not hit the
					// MAX_RETRIES guard.
					startServerCount = SERVER_START_FAILURE + 1;
				}
				this.ServerPort = port;
				return port;
			}
		}

		/// <summary>
		/// Asks the server for ?test=port and expects port + 1 back; for example, port 23456 must
		/// answer 23457 within one second. Any failure, such as a timeout, a refused connection or
		/// a non-numeric body, yields false. A port of -1 is rejected without sending a request.
		/// </summary>
		private bool CheckServerOk(int port)
		{
			if (port == SERVER_START_FAILURE)
				return false;

			string check = string.Format("http://localhost:{0}/?test={0}", port);
			try
			{
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(check);
				req.Timeout = req.ReadWriteTimeout = 1000;
				using (var response = (HttpWebResponse) req.GetResponse())
				{
					using (var str = new StreamReader(response.GetResponseStream()))
					{
						int resp = int.Parse(str.ReadToEnd().Trim());
						// when server is up we assume that the sereris is ready (in terms of accepting commands)
						return resp == port + 1;
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(this, "failed to check server: {0}", e);
			}
			return false;
		}

		void ListenerProc(IAsyncResult ar)
		{
			// The next BeginGetContext is issued before this request is handled, so the listener
			// keeps accepting while a request is parked or a command runs. An
			// ObjectDisposedException is treated as disposal of the parser and ends the callback
			// without re-arming.
			try
			{
				var ctx = listener.EndGetContext(ar);
				listener.BeginGetContext(ListenerProc, null);
				this.ProcessClient(ctx);
			}
			catch(HttpListenerException e)
			{
				// will ignore
				Log.Warning(this, "ignored listener exception: {0}", e);
			}
			catch (ObjectDisposedException)
			{
				// odbieramy jako disponowanie parsera
				return;
			}
			catch (Exception e)
			{
				Log.Warning(this, "listener error: {0}", e);
			}
		}
		/// <summary>
		/// trafiają tu requesty z js, w zasadzie będę dostawał tylko requesty z js!! (z js/html tworzącego request)
		/// </summary>
		/// <param name="ctx"></param>
		void ProcessClient(HttpListenerContext ctx)
		{
			// The keys are checked in the order test, msg, wait, and the first non-empty one
			// decides. A request with none of them gets no response here.
			if (!String.IsNullOrEmpty(ctx.Request.QueryString[QUERY_TEST]))
			{
				// Echoes the number plus one, which is the value CheckServerOk verifies.
				int testVal = int.Parse(ctx.Request.QueryString[QUERY_TEST]);
				var sw = new StreamWriter(ctx.Response.OutputStream);
				sw.WriteLine(testVal + 1);
				sw.Flush();
				ctx.Response.OutputStream.Flush();
				ctx.Response.Close();
				return;
			}
			if (!String.IsNullOrEmpty(ctx.Request.QueryString[QUERY_CALLBACK]))
			{
				// The page encodes & and = as word tokens so they survive the query string; they
				// are restored here before parsing.
				string callbackArg = new StringBuilder(ctx.Request.QueryString[QUERY_CALLBACK])
					.Replace("AMPERSANT", "&")
					.Replace("EQUALS", "=")
					.ToString();
				// Runs synchronously on the listener thread, before the 200 reply is sent.
				base.CommandReceived(callbackArg);
				ctx.Response.StatusCode = 200;
				ctx.Response.Close();
				return;
			}
			if (!String.IsNullOrEmpty(ctx.Request.QueryString[QUERY_WAIT]))
			{
				// Long-poll request whose response is left open. Any older parked request is
				// answered with 403 first. The new one is then stored, and a waiting ExecuteJs is
				// woken.
				lock (this.waitLock)
				{
					this.KillWaitCtx();
					this.waitCtx = ctx;
					Monitor.Pulse(this.waitLock);
				}
				return;
			}
		}

		public bool HasWaitCtx
		{
			get {
				// Monitor locks are reentrant, so ExecuteJs can read this property while it
				// already holds waitLock.
				lock (waitLock)
				{
					return this.waitCtx != null;
				}
			}
		}

		/// <summary>
		/// Answers the parked request with 403 and clears it. The finally block clears the field
		/// even when closing fails. Callers in ProcessClient and Dispose hold waitLock.
		/// </summary>
		void KillWaitCtx()
		{
			if (this.waitCtx != null)
			{
				try
				{
					waitCtx.Response.StatusCode = 403; //HttpStatusCode.Forbidden does not exist in MonoTouch
					this.waitCtx.Response.Close();
				}
				catch (Exception e) {
					Log.Warning(this, "error while closing old context: {0}", e);
				}
				finally
				{
					this.waitCtx = null;
				}

			}
		}

		public void ClearContext()
		{
			this.KillWaitCtx();
		}

		/// <summary>
		/// Error handlers receive the exception, the command and the cancel flag, which is enough
		/// to repeat the same call.
		/// </summary>
		public event Action<Exception, string, bool> OnExecuteError;
		public event Action OnExecuteSuccess;
		/// <summary>
		/// Delivers a script to the page as the body of the parked wait request. If
		/// canCancelIfNoWaitCtx is set and nothing is parked, the command is dropped and no event
		/// is raised. Otherwise the caller blocks on waitLock until ProcessClient pulses with a new
		/// request.
		/// </summary>
		public void ExecuteJs(string command, bool canCancelIfNoWaitCtx)
		{
			HttpListenerContext ctx = null;
			lock (waitLock)
			{
				while (true)
				{
					if(canCancelIfNoWaitCtx && !HasWaitCtx)
						return;
					while(waitCtx == null)
						Monitor.Wait(waitLock);
					if (waitCtx != null)
					{
						// Taking ownership under the lock means each parked request is answered
						// only once.
						ctx = waitCtx;
						waitCtx = null;
					}
					break;
				}
			}
			try
			{
				// The response is written outside the lock so a slow write does not block new wait
				// requests from being parked.
				var sw = new StreamWriter(ctx.Response.OutputStream);
				sw.WriteLine(command);
				sw.Flush();
				ctx.Response.OutputStream.Flush();
				ctx.Response.Close();
				if (OnExecuteSuccess != null)
					OnExecuteSuccess();
			}
			catch(Exception e) {
				Log.Warning(this, "failed to execute js: {0}", e);
				if(this.OnExecuteError != null)
					this.OnExecuteError(e, command, canCancelIfNoWaitCtx);
			}
		}
		#endregion
		#region command interpretation
		/// <summary>
		/// Handles only commands that the base parser declines, and returns false for unknown
		/// names. A known name returns true even when no handler is attached. Missing keys or
		/// unparsable values are rethrown, wrapped with the command text, the name and the map
		/// contents.
		/// </summary>
		protected override bool InterpretCommand(string cmd, string commandName, Dictionary<string, string> map)
		{
			try
			{
				if (base.InterpretCommand(cmd, commandName, map))
					return true;
				switch (commandName)
				{
					case COMMAND_IMAGE_CLICK:
						if (OnImageDoubleClicked != null)
						{
							OnImageDoubleClicked(
								bool.Parse(map[ARG_FOUND]),
								int.Parse(map[ARG_X]),
								int.Parse(map[ARG_Y]),
								map.ContainsKey(ARG_IMAGE_SOURCE) ? map[ARG_IMAGE_SOURCE] : null
							);
						}
						break;
					case COMMAND_URL_CLICK:
						if (OnLinkClicked != null)
						{
							OnLinkClicked(
								bool.Parse(map[ARG_FOUND]),
								int.Parse(map[ARG_X]),
								int.Parse(map[ARG_Y]),
								map.ContainsKey(ARG_HREF) ? map[ARG_HREF] : null
							);
						}
						break;
					case COMMAND_SELECTION_CHANGED:
						if (OnSelectionChanged != null)
						{
							string selectionId = map.ContainsKey(ARG_ID) ? map[ARG_ID] : null;
							OnSelectionChanged(selectionId);
						}
						break;
					case COMMAND_SELECTED_TEXT:
						if (OnTextSelected != null)
						{
							// parse request differently as it can contain a separator
							string argString = cmd.Substring(cmd.IndexOf('|') + 1);
							// Example: if the text after the first '|' is "3|a|b", separator is 1,
							// count is 3 and selection is "a|b", so bars inside the selection are
							// kept. Without a second '|' the command is consumed and ignored.
							int separator = argString.IndexOf('|');
							if (separator < 0)
								return true;
							int count = int.Parse(argString.Substring(0, separator));
							string selection = argString.Substring(separator + 1);
							OnTextSelected(count, selection);
						}
						break;
					case COMMAND_HIGHLIGHTED_COUNT:
						if (OnHighlightedCount != null)
						{
							int highlightCnt = int.Parse(map[ARG_COUNT]);
							OnHighlightedCount(highlightCnt);
						}
						break;
					case COMMAND_VISIBLE_RANGE:
						if (OnVisibleRange != null)
						{
							// A missing key raises KeyNotFoundException and a bad number raises
							// FormatException; both are wrapped by the catch below.
							var token = map[ARG_TOKEN];
							int first = int.Parse(map[ARG_FIRST]);
							int last = int.Parse(map[ARG_LAST]);
							OnVisibleRange(token, first, last);
						}
						break;
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				var sb = new StringBuilder("error on interpreting command: ");
				sb.AppendLine(cmd ?? "NULL");
				sb.AppendFormat("commandName = {0}\r\n", commandName ?? "NULL");
				sb.Append("map : ");
				if (map != null)
				{
					foreach (var obj in map)
					{
						sb.AppendFormat("{0}={1}; ", obj.Key, obj.Value);
					}
				}
				else
				{
					sb.Append("NULL");
				}
				sb.AppendLine();
				sb.AppendFormat("error: {0}", e);
				throw new Exception(sb.ToString(), e);
			}
			return true;
		}
		#endregion
		/// <summary>
		/// Setting disposed under waitLock makes StartServer return DISPOSED_PORT from then on. Any
		/// parked request is answered with 403. Errors from stopping the listener are ignored.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			this.OnLinkClicked = null;
			this.OnImageDoubleClicked = null;
			this.OnExecuteError = null;
			this.OnExecuteSuccess = null;
			lock (this.waitLock)
			{
				this.KillWaitCtx();
				this.disposed = true;
			}
			try
			{
				this.listener.Stop();
			}
			catch
			{
				// nic sensownego nie możemy zrobić
			}
		}
	}
}
