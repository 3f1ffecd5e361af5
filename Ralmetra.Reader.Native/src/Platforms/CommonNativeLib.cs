/*
 * Wraps two native libraries through P/Invoke: a device library that delivers numbered events, and
 * a browser library driven by URL loads, script evaluation and resizing. Init starts a Qt thread
 * that sets up both native dispatchers and the SDK. It then starts a background loop that blocks
 * in acceptEvent and routes each event code to logging, C# events, or in-memory URL responses.
 * String arguments for the current event are cached in static fields that are cleared on each loop
 * iteration. Dispose quits the Qt app and stops both threads, joining each with a short timeout
 * before aborting it.
 */
using System;
using System.Runtime.InteropServices;

using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Comm.Http;
using System.Threading;

namespace Ralmetra.Reader.Native.Platforms {
	public abstract class CommonNativeLib : AbstractNativeWrapper,IBrowserCommunicable {
		internal const string LIB      = "./lib/libonyx_ralmetra.so"; 
        internal const string BROWSERLIB = "./lib/liblegimi_browser.so";

		/// <summary>
		/// Set by Dispose so that the finally block in qtApp skips BrowserKilled_fire when shutdown
		/// was requested.
		/// </summary>
		private bool isDisposing = false;
		
		private Thread eventLoopThread;
		private Thread qtAppThread;
		/// <summary>
		/// Cleared only when processEvent sees Events.END; the loop checks it after each event is
		/// handled.
		/// </summary>
		private bool eventLoopRunning = true;
		/// <summary>
		/// Both of these events are set on the Qt thread, and Init waits on them to order its
		/// startup steps.
		/// </summary>
		private ManualResetEvent sdkInited = new ManualResetEvent(false);
		private ManualResetEvent dispatcherInited = new ManualResetEvent(false);
		/// <summary>
		/// Set when a RESIZED event arrives; SynchronousResize resets it and then waits on it.
		/// </summary>
		private ManualResetEvent windowResized = new ManualResetEvent(false);
		protected bool inited = false;
		
		protected onURLRequested_func_type onURLRequested_func ;
		/// <summary>
		/// Static cache of the current event's string argument, shared by every instance and
		/// cleared by eventLoop before each event.
		/// </summary>
		protected static string lastCharArg;
		private static string lastCharArg_w;
		
		#region native methods imports
		[DllImport(BROWSERLIB)] protected static extern int BeginStartBrowser(int argc, string[] argv);
		[DllImport(BROWSERLIB, EntryPoint="BeginLoadUrl")] protected static extern void BeginLoadUrl_inner(string url);
		[DllImport(BROWSERLIB)] protected static extern void eval(string str);
		[DllImport(BROWSERLIB)] protected static extern void ResizeWindow(int width, int height);
		[DllImport(BROWSERLIB)] protected static extern void EnableInMem(bool en);
		[DllImport(BROWSERLIB)] protected static extern void UrlResponse([MarshalAs(UnmanagedType.LPStruct)] MemHttpResponse resp);
		/// <summary>
		/// Uses the same native entry point as UrlResponse but takes a raw pointer instead of a
		/// marshalled class.
		/// </summary>
		[DllImport(BROWSERLIB, EntryPoint="UrlResponse")] protected static extern void UrlResponsePtr(IntPtr resp);
		[DllImport(BROWSERLIB, EntryPoint="showButton")] public static extern void showButton_browser();
		[DllImport(BROWSERLIB)] protected static extern void initBrowserDispatcher();
		[DllImport(BROWSERLIB)] protected static extern void setLocale(int locale);
		[DllImport(BROWSERLIB, EntryPoint="GetPageBody")] protected static extern IntPtr _GetPageBody();
		
		[DllImport(LIB)] public static extern void initSDK();
		[DllImport(LIB)] public static extern bool sdioState();
		[DllImport(LIB)] public static extern void showButton();
		[DllImport(LIB)] protected static extern int GetIntArg();
		[DllImport(LIB)] protected static extern void initEventDispatcher();
		[DllImport(LIB)] public static extern void enableSuspend();
		[DllImport(LIB)] public static extern void disableSuspend();
		[DllImport(LIB)] public static extern int getSuspendInterval();
		[DllImport(LIB)] public static extern void setSuspendInterval(int ms);
		[DllImport(LIB)] public static extern void setBusyIcon(bool busy);
		[DllImport(LIB)] protected static extern IntPtr GetCharArg(int size);
		[DllImport(LIB)] protected static extern IntPtr GetCharArg_w(int size);
		[DllImport(LIB)] protected static extern int GetCharArgLen();
		[DllImport(LIB)] protected static extern int acceptEvent();
		[DllImport(LIB)] protected static extern void endAcceptEvent();
		[DllImport(LIB)] public static extern void startQtApp();
		[DllImport(LIB)] public static extern void quitQtApp();
		
		#endregion		
		
		#region events
		public event Action LoadingFinished;
		public event Action<string> ExpressionEvaluted;
		public event Action<string> CommandReceived;
		public event Action<int,int,string> EventReceived;
		public event Action QtAppFinished;
		#endregion

		#region init & dispose
		protected CommonNativeLib() {
		}
		
		
		public override void Init(NativeConfigOverride cfg) {

			// Runs before any thread starts, so subclasses can adjust settings before native
			// initialisation.
			overrideSettings(cfg);
			Log.Verbose(this, "[Init]");
			
			eventLoopThread = new Thread(eventLoop) { IsBackground=true,Name="native event loop" };
			
			qtAppThread = new Thread(qtApp) { IsBackground=true,Name="qt app" };
			
			qtAppThread.Start();
			// Makes sure initEventDispatcher and initBrowserDispatcher have run before the loop
			// thread first calls acceptEvent.
			dispatcherInited.WaitOne();
			eventLoopThread.Start();
			// Init returns only after initSDK and InitQt have completed on the Qt thread.
			sdkInited.WaitOne();
						
			inited=true;
		}

		protected virtual void overrideSettings(NativeConfigOverride cfg) {
		}

		protected virtual void InitQt(){
		}

		/// <summary>
		/// Thread body: initialises the dispatchers and the SDK, then calls startQtApp. When that
		/// returns or throws, the finally block ends the event loop, raises QtAppFinished, and
		/// reports the browser as killed unless Dispose is running.
		/// </summary>
		void qtApp() {
			try{
				initEventDispatcher();
				initBrowserDispatcher();
				dispatcherInited.Set();
				initSDK();
				// Subclass hook that runs on the Qt thread before sdkInited is set.
				InitQt();
				sdkInited.Set();
				startQtApp();
			} catch(ThreadAbortException){
				return;
			} finally {
				EndEventLoop();
				if (QtAppFinished!=null)
					QtAppFinished();
				if (!isDisposing)
					BrowserKilled_fire();
			} 
		}

		/// <summary>
		/// Tells the native side to stop accepting events, waits up to 300 ms for the loop thread,
		/// and aborts it if it is still running.
		/// </summary>
		void EndEventLoop() {
			Log.Verbose(this, "[qtApp] endAcceptEvent");
			endAcceptEvent();
			Log.Verbose(this, "[qtApp] join event loop thread");
			if (eventLoopThread.Join(300))
				Log.Verbose(this, "[qtApp] joined native event loop");
			else {
				Log.Verbose(this, "[qtApp] ABORTING native event loop");
				eventLoopThread.Abort();
			}
		}
		
		/// <summary>
		/// releases unmanaged resources
		/// </summary>
		public override void Dispose() {
			isDisposing=true;
			Log.Warning(this, "[Dispose]");
			if (inited) {
				// Compares against the exact states Running and Background, so a combined state
				// such as Background with WaitSleepJoin does not match.
				if (qtAppThread.ThreadState==ThreadState.Running || qtAppThread.ThreadState==ThreadState.Background) {
					Log.Verbose(this, "[Dispose] quit qt app");
					quitQtApp();
				}
				Log.Verbose(this, "[Dispose] join qt app thread");
				if (qtAppThread.Join(300))
					Log.Verbose(this, "[Dispose] joined qt app thread");
				else {
					Log.Warning(this, "[Dispose] ABORTING qt app thread");
					// If the Qt thread has not finished within 300 ms it is aborted, and the event
					// loop is also ended from this thread.
					qtAppThread.Abort();
					EndEventLoop();
				}
			}
			Log.Warning(this, "[Dispose] end");
		}
		#endregion
		
		#region event processing
		/// <summary>
		/// Device events are matched first; any code not handled there is reinterpreted as a
		/// browser event. For example, code 103 matches no Events case, so it falls through and
		/// becomes BrowserEvents.LOAD_FINISHED (101 BROWSER_PRINT, 102 URL_REQUESTED, 103).
		/// </summary>
		protected virtual void processEvent(int ev) {
			Events e = (Events)ev;
			string arg;
			switch (e) {
				case Events.PRINT_STDOUT :
					arg=GetCharArg();
					// Native output containing "Error:" is logged as an error, and everything else
					// as verbose; trailing newlines are trimmed in both cases.
					if (arg.Contains("Error:"))
						Log.Error("Devicelib: {0}",arg.TrimEnd('\n'));
					else {
						Log.Verbose("Devicelib", "{0}",arg.TrimEnd('\n'));
					}
					return;
				case Events.END :
					Log.Verbose(this, "Events.END");
					eventLoopRunning = false;
					return;
					// OP_COMPLETE (8) and the unlisted codes 2–7 fall through to the second
					// switch, where they match nothing and are ignored.
					case Events.OP_COMPLETE :
						break;
			}
			var e2 = (BrowserEvents)ev;
			switch (e2) {
				case BrowserEvents.LOAD_FINISHED :
					Log.Verbose(this, "[loadingFinished]");
					if (LoadingFinished!=null)
						LoadingFinished();
					return;
				case BrowserEvents.URL_REQUESTED :
					// Asks the handler installed through OnURLRequested for a response to the
					// requested URL and hands it back to the browser.
					var m = onURLRequested_func(GetCharArg());
					Log.Verbose(this, "Mem response:\n{0}" , m.ToString());
					PassUrlResponse(m);
					return;
				case BrowserEvents.URL_REQUESTED_W :
					// Same as URL_REQUESTED, but the URL is read through the wide-string accessor.
					var m2 = onURLRequested_func(GetCharArg_w());
					Log.Verbose(this, "Mem response:\n{0}" , m2.ToString());
					PassUrlResponse(m2);
					return;
				case BrowserEvents.BROWSER_PRINT :
					string msg = GetCharArg();
					Log.Verbose("Browser", "{0}",msg.TrimEnd('\n'));
					return;
					case BrowserEvents.EXPRESSION_EVALUATED :
						string s=GetCharArg();
						Log.Verbose(this, "evaluation result: {0}" , s);
						if (ExpressionEvaluted!=null)
							ExpressionEvaluted(s);
						return;
				case BrowserEvents.RESIZED :
					Log.Verbose(this, "window resized");
					windowResized.Set();
					return;
					case BrowserEvents.END :
						return;
			}		
		}
		
		/// <summary>
		/// Each iteration blocks in acceptEvent, then clears the cached strings so this event's
		/// argument is read fresh. EventReceived subscribers see the code, the int argument and the
		/// string argument before processEvent runs. Because of the cache, processEvent reuses the
		/// same string without a second native read.
		/// </summary>
		protected void eventLoop() {
			while (eventLoopRunning) {
				int evt=acceptEvent();
				lastCharArg=null;
				lastCharArg_w=null;
				if (EventReceived!=null)
					EventReceived(evt, GetIntArg(), GetCharArg());
				processEvent(evt);
			}
			
			Log.Warning(this, "Event Loop ended");
		}
		#endregion
		
		#region browser methods
		/// <summary>
		/// Builds the browser arguments: program name, start URL, and "-h" "790", plus the key and
		/// value pair from the current auth when the verifier is enabled. Extra arguments are
		/// appended after these. The method always returns -1.
		/// </summary>
		public override int startBrowser(string startUrl,params string[] additionalArgs) {
			Log.Verbose("[Ralmetra.Reader.Native]", "starting web browser: {0}",startUrl);
			new ManualResetEvent(false);
		    
		    var inf = ((BrowserVerifier)Platform.Instance.BrowserVerifier).CurrentAuth;
		    if (Platform.Instance.BrowserVerifier.Enabled) {
                startBrowserInner(new string[]{ "browser", startUrl, "-h", "790", "-k", inf.key, "-a", inf.val }, additionalArgs);
            } else {
                startBrowserInner(new string[]{ "browser", startUrl, "-h", "790" }, additionalArgs);
            }
            
            return -1;
		}
		#endregion
		
		/// <summary>
		/// Starts a background thread that reads stdin until end of input. Lines starting with
		/// "js:" are evaluated without the prefix, so "js:f()" runs "f()". Other lines with a colon
		/// in their first five characters go to CommandReceived, or to eval if there are no
		/// subscribers. All other lines are ignored.
		/// </summary>
		public override int startConsole() {
			new Thread(() => {
				while (true) {
					string s = Console.ReadLine();
					if (s == null)
						break;
					if (s.StartsWith("js:"))
						eval(s.Substring(3));
					else if (s.IndexOf(":",0,Math.Min(5,s.Length))>=0) {
						if (CommandReceived!=null)
							CommandReceived(s);
						else
							eval(s);
					}
				}
			}){ IsBackground=true ,Name="Console"}.Start();
			return 1;
		}
		
		/// <summary>
		/// Concatenates the base and extra arguments into one array; argc is the combined length.
		/// </summary>
		void startBrowserInner(string[] args,params string[] additionalArgs) {
			
			string[] all = new string[args.Length+additionalArgs.Length];
			Array.Copy(args, all, args.Length);
			Array.Copy(additionalArgs, 0, all, args.Length, additionalArgs.Length);
			BeginStartBrowser(all.Length,all);
		}
		
		/// <summary>
		/// Copies the managed body into memory from AllocHGlobal and stores the pointer and its
		/// length on the response. A null body leaves the length header at 0.
		/// </summary>
		protected void PassUrlResponse(MemHttpResponse memResp){
			memResp.ContentLengthHeader=0;
			if (memResp.Content_array!=null){
				var ptr=Marshal.AllocHGlobal(memResp.Content_array.Length);
				Marshal.Copy(memResp.Content_array, 0, ptr, memResp.Content_array.Length);
				memResp.Content=ptr;
				memResp.ContentLengthHeader=memResp.Content_array.Length;
			}
			UrlResponse(memResp);
		}
		
		
		public override void setBrowserLocale(string lan) {
			
			BrowserLocale par = BrowserLocale.EN;
			// Only "pl" selects Polish; any other value, including null, selects English.
			if (lan=="pl")
				par=BrowserLocale.PL;
			
			setLocale((int)par);
		}
		public string GetPageBody() {
			return Marshal.PtrToStringAnsi(_GetPageBody());
		}
		/// <summary>
		/// Returns the cached value if present. A zero length returns "" without caching, so the
		/// next call queries the native side again.
		/// </summary>
		protected static string GetCharArg() {
			if (lastCharArg!=null)
				return lastCharArg;
				
			int len=GetCharArgLen();
			if (len==0) 
				return "";
				
			lastCharArg=Marshal.PtrToStringAnsi(GetCharArg(len));
			return lastCharArg;
		}
		
		protected static string GetCharArg_w() {
			if (lastCharArg_w!=null)
				return lastCharArg_w;
				
			int len=GetCharArgLen();
			if (len==0) 
				return "";
			
			
			// Decodes with PtrToStringAuto, whose character encoding depends on the platform.
			lastCharArg_w=Marshal.PtrToStringAuto(GetCharArg_w(len));
			return lastCharArg_w;
		}
		
		/// <summary>
		/// Set-only property: it stores the handler for URL_REQUESTED events and switches the
		/// browser into in-memory mode.
		/// </summary>
		public Func<string,MemHttpResponse> OnURLRequested {
			set {
				onURLRequested_func=value.Invoke;
				EnableInMem(true);
			}
		}
		
		protected delegate MemHttpResponse onURLRequested_func_type(string url);
		
		public void LoadUrl(string url) {
			BeginLoadUrl_inner(url);
		}
		public void Resize(int width, int height) {
			ResizeWindow(width,height);
		}
		
		public void SynchronousResize(int width, int height) {
			// Resetting before the resize stops an earlier RESIZED event from satisfying this
			// wait; the method throws if no RESIZED arrives within 2000 ms.
			windowResized.Reset();
			ResizeWindow(width,height);
			if (!windowResized.WaitOne(2000,true))
				throw new Exception("window resize timeout");
		}
		
		public void Eval(string str) {
			Log.Verbose(this, "evaluate expression: {0}", str);
			eval(str);
		}
		
		private readonly object evalLock = new object();
		
		string evalResult;
		/// <summary>
		/// Holding evalLock until Monitor.Wait releases it means the callback cannot pulse before
		/// this thread is waiting, so the result is never lost. The lock also serializes concurrent
		/// calls. The callback is subscribed before eval starts on its own thread, and the wait
		/// times out after 1000 ms, unsubscribing and throwing.
		/// </summary>
		public string EvalWithResult(string str) {
			string res;
			Action<string> callback = CommonNativeLib_ExpressionEvaluted;

			Log.Verbose(this, "evaluate expression with result: {0}", str);

			lock (evalLock) {
				evalResult = null;
				
				ExpressionEvaluted += callback;
				
				new Thread(() => {
					eval(str);
				}){ Name="EvalWithResult" }.Start();
				
				if (!Monitor.Wait(evalLock, 1000)) {
					ExpressionEvaluted -= callback;
					Log.Warning(this, "Evaluation of expression: "+str+" has timed out");
					throw new Exception("Evaluation of expression: "+str+" has timed out");
				}
				
				res = evalResult;
				
				ExpressionEvaluted -= callback;
			}
			return res;
		}

		/// <summary>
		/// Runs on the event loop thread; it stores the result and wakes the caller blocked in
		/// EvalWithResult.
		/// </summary>
		void CommonNativeLib_ExpressionEvaluted(string result) {
			lock (evalLock) {
				evalResult = result;
				Monitor.Pulse(evalLock);
			}
		}
		
		
		#region browser events
		
		/// <summary>
		/// Numbered from 101 so these codes do not overlap with Events (1–9); URL_REQUESTED_W is
		/// 107.
		/// </summary>
		public enum BrowserEvents {
		    BROWSER_PRINT=101,
		    URL_REQUESTED,
		    LOAD_FINISHED,
		    END,
		    EXPRESSION_EVALUATED,
		    RESIZED,
		    URL_REQUESTED_W
		}
		public enum Events {
			PRINT_STDOUT=1,
			ABOUT_TO_SUSPEND ,
			WAKEUP ,
			CONNECT_TO_PC,
			SDIO_CHANGED,
			SD_CARD_CHANGED,
			KEY_PRESSED,
			OP_COMPLETE,
    		END
		}
		#endregion
	}
}
