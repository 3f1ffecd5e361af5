/*
 * Central event dispatcher, created once and reachable through AppEventLoop. Providers either push
 * events onto a stack, which a dedicated loop thread pops and hands to a thread pool, or process
 * them synchronously on their own thread. Both paths run handleEvent, which calls the matching
 * handlers in priority order, interprets their result status, runs any chained events and reports
 * back to the event's sender. Handlers are indexed under every event type and scope they accept
 * and guarded by handlerMutex; providers, the event stack and the loop state each have their own
 * lock. A QuitAppResult from either path stops the loop.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Utils.Concurrent;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;


namespace Ralmetra.Reader.ControlFlow
{
    public class MainEventLoop
    {
        public const ushort EVENT_PRIORITY_TOP = 100;
        /// <summary>
        /// Minimum priority for chained events: only handlers with a Priority of at least 1000 see
        /// them.
        /// </summary>
        public const ushort EVENT_PRIORITY_CHAINED = 1000;

        /// <summary>
        /// Set by the constructor under initLock; SendEvent and ProcessEvent use it, so a loop must
        /// have been constructed before they are called.
        /// </summary>
        private static MainEventLoop instance;
        private static readonly object initLock = new object();
        public static MainEventLoop AppEventLoop
        {
            get
            {
                lock (initLock) { return instance; }
            }
        }

        /// <summary>
        /// Receives every exception a handler throws other than AbortQueryException, and returning
        /// true swallows it. With several subscribers, only the last one's return value counts.
        /// </summary>
        public event Func<Exception, bool> ExceptionOccured;

        /// <summary>
        /// Last in, first out: the newest pushed event is handled first. A stop marker is therefore
        /// taken before any events still waiting, and those stay in the stack.
        /// </summary>
        private readonly Stack<IApplicationEvent> eventStack = new Stack<IApplicationEvent>();
        /// <summary>
        /// Runs each popped event as a job; the loop thread itself only dequeues.
        /// </summary>
        private ThreadPool pool = new ThreadPool();
        private readonly EventHandlerSelector selector = new EventHandlerSelector();
        private System.Threading.Thread eventLoopThread = null;
        /// <summary>
        /// Guards eventLoopThread and running, and is the monitor that waitForExit waits on.
        /// </summary>
        private readonly object loopMutex = new object();
        /// <summary>
        /// Guards eventStack and is pulsed whenever an event is pushed.
        /// </summary>
        private readonly object eventMutex = new object();
        /// <summary>
        /// Set under loopMutex by startEventLoop and cleared only by the loop thread when it ends.
        /// </summary>
        private volatile bool running = false;

        /// <summary>
        /// Keyed by the provider's class name, so only one provider of a given class can be
        /// registered at a time.
        /// </summary>
        private readonly Dictionary<string, IEventProvider> registeredProviders = new Dictionary<string, IEventProvider>();
        private object providerMutex = new object();
        private HandleApplicationEventDelegate<IApplicationEvent> providerDelegate;
        private HandleSyncApplicationEventDelegate<IApplicationEvent> providerSyncDelegate;

        private readonly object handlerMutex = new object();
        /// <summary>
        /// Keyed by getHandlerName; used for duplicate checks and to confirm that a handler being
        /// removed is registered.
        /// </summary>
        private Dictionary<string, IEventHandler> registeredHandlers = new Dictionary<string, IEventHandler>();
        /// <summary>
        /// A handler appears in the list of each type and scope pair it accepts, and each list is
        /// kept sorted by EventHandlerComparer.
        /// </summary>
        private Dictionary<EventTypeDescriptor, List<IEventHandler>> handlersByTypeScope = new Dictionary<EventTypeDescriptor, List<IEventHandler>>();

        /// <summary>
        /// Only the types and scopes listed here get keys in handlersByTypeScope, so an enum value
        /// missing from these arrays reaches no handler.
        /// </summary>
        private readonly Array eventTypes = new EventType[]{ EventType.Activation,
                                                   EventType.Any,
                                                   EventType.Browsing,
                                                   EventType.Chained,
                                                   EventType.Documents,
                                                   EventType.Network,
                                                   EventType.Plugin,
                                                   EventType.Settings,
                                                   EventType.Synchronization,
                                                   EventType.UserAction };

        private readonly Array eventScopes = new EventScope[]{EventScope.Internal,
                                                     EventScope.Plugin,
                                                     EventScope.PluginTypeMarkup,
                                                     EventScope.PluginTypeQuery,
                                                     EventScope.PluginTypeSynchronization,
                                                     EventScope.Public};


        /// <summary>
        /// A second construction throws. The delegates handed to providers are built once here, and
        /// then the default handlers are registered; field initializers have already created the
        /// handler tables by that point.
        /// </summary>
        public MainEventLoop()
        {
            lock (initLock)
            {
                if (instance != null) throw new Exception("main event loop can only be created once");
                instance = this;
            }
            this.providerDelegate = new HandleApplicationEventDelegate<IApplicationEvent>(pushEvent);
            this.providerSyncDelegate = new HandleSyncApplicationEventDelegate<IApplicationEvent>(handleEventSync);
            new DefaultEventLoopConnector().registerAll(this);
        }

        /// <summary>
        /// eventLoopThread is never reset, so this stays true once the loop has started, even after
        /// it has ended.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock(loopMutex) { return this.eventLoopThread != null || running == true; }
            }
        }

        /// <summary>
        /// The loop can be started only once per instance. running is set before Start so that the
        /// new thread enters its while loop, and Start runs outside the lock.
        /// </summary>
        public void startEventLoop()
        {
            lock (loopMutex)
            {
                if (this.eventLoopThread != null || running) throw new Exception("event loop already running");
                this.eventLoopThread = new System.Threading.Thread(() => eventLoop());
                this.eventLoopThread.Name = "EventLoop";
                this.running = true;
            }
            this.eventLoopThread.Start();
        }

        public void stopEventLoop()
        {
            lock (eventMutex)
            {
                // Ends the loop with a marker that wakes popEvent; the loop clears running itself
                // once it has ended, so waitForExit waits for that.
                pushEvent(new StopEventLoopEvent());
            }            
        }

        /// <summary>
        /// Returns at once if the loop is not running; otherwise it waits in a loop until the loop
        /// thread clears running and calls PulseAll.
        /// </summary>
        public void waitForExit()
        {
            lock (this.loopMutex)
            {
                while (this.running)
                {
                    System.Threading.Monitor.Wait(this.loopMutex);
                }
            }
        }

		public bool waitForExit(int timeout)
		{
			bool ret = true;
			lock (this.loopMutex)
			{
				if (this.running)
				{
					// Returns false on timeout; true once the loop has ended, or right away when it is
					// not running.
					ret = System.Threading.Monitor.Wait(this.loopMutex, timeout);
				}
			}
			return ret;
		}

        /// <summary>
        /// Runs on the EventLoop thread. popEvent blocks until an event exists; the stop marker
        /// ends the loop without being dispatched, and every other event goes to the pool. After
        /// the loop ends, it stops the pool, then clears running and wakes all waitForExit callers.
        /// </summary>
        private void eventLoop()
        {
            while (running)
            {
                IApplicationEvent ev = popEvent();
                if (ev is StopEventLoopEvent) break;
                handleEventAsync(ev);
            }
            pool.Stop();
            
            lock (this.loopMutex) { running = false; System.Threading.Monitor.PulseAll(this.loopMutex); }
        }

        /// <summary>
        /// Wraps the event as the single argument of a pool job, which eventWorker unpacks.
        /// </summary>
        private void handleEventAsync(IApplicationEvent ev)
        {
            pool.QueueUserWorkItem(new JobDescription(){ Action = eventWorker, Args = new object[] { ev } });
        }

        /// <summary>
        /// Runs the event on the caller's thread with no minimum priority and returns its result;
        /// providers reach it through ProcessEvent.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private AEventResult handleEventSync(IApplicationEvent ev)
        {
            AEventResult result = handleEvent(ev, 0);
            stopEventLoopOrNot(result);
            return result;
        }

        /// <summary>
        /// Pool-side counterpart of handleEventSync; apart from the quit check, its result is
        /// dropped.
        /// </summary>
        private void eventWorker(object[] argsArray)
        {
            IApplicationEvent ev = (IApplicationEvent)argsArray[0];
            AEventResult result = handleEvent(ev, 0);
            stopEventLoopOrNot(result);
        }

        /// <summary>
        /// A quit result from any path stops the loop by pushing the stop marker.
        /// </summary>
        private void stopEventLoopOrNot(AEventResult result)
        {
            if (result is QuitAppResult) stopEventLoop();
        }

        /// <summary>
        /// Calls each selected handler in ascending priority. Unhandled, Processing and unknown
        /// statuses move on to the next handler; Continue is held and also moves on; Success or
        /// Failed ends the run at once. Events chained by any non-Unhandled result run afterwards,
        /// each with minimum priority 1000, stopping at the first one that returns null.
        /// </summary>
        private AEventResult handleEvent(IApplicationEvent ev, int minPriority)
        {
            // Quit is answered without calling handlers; the caller's quit check then stops the
            // loop.
            if (ev is ApplicationQuitEvent) return new QuitAppResult();

            List<IEventHandler> selected = selectHandlersForEvent(ev, minPriority);
            // With no matching handler, the sender gets no callback.
            if (selected.Count == 0) { return null; }

            AEventResult handlerResult = null;
            AEventResult curResult = null;
            int breakChainCount = 0;
            List<IApplicationEvent> delayedEvents = new List<IApplicationEvent>();

            foreach (IEventHandler handler in selected)
            {
                try
                {
                    // Every handler receives the single shared ApplicationState.
                    curResult = handler.handle(ev, ApplicationState.Current);
                }
                catch (AbortQueryException) { throw; }
                catch (Exception ex)
                {
                    // A swallowed exception yields null, which counts as no answer from this
                    // handler.
                    curResult = handleEventException(ex, ev);
                }

                if (curResult != null)
                {
                    // Results with status Unhandled contribute no chained events.
                    if (curResult.Status != EventResultStatus.Unhandled && curResult.ChainedEvents != null) delayedEvents.AddRange(curResult.ChainedEvents);

                    switch (curResult.Status)
                    {
                        case EventResultStatus.Unhandled:
                            continue;

                        case EventResultStatus.Success:
                        case EventResultStatus.Failed:
                            if(ev.Sender != null) ev.Sender.eventHandleFinished(ev);
                            // Chained events gathered so far, this result's included, still run as
                            // below; the run's result stays this handler's.
                            foreach (IApplicationEvent nextEvent in delayedEvents)
                            {
                                if (handleEvent(nextEvent, MainEventLoop.EVENT_PRIORITY_CHAINED) == null) break;
                            }
                            return curResult;
                            

                        case EventResultStatus.Continue:
                            // Only the latest Continue result is kept, while breakChainCount
                            // counts all of them.
                            handlerResult = curResult;
                            ++breakChainCount;
                            break;

                        case EventResultStatus.Processing:
                        default:
                            continue;
                    }
                }
            }
            // chainedResult ends as the result of the last chained event run. With events a and b
            // answered by X and Y, it is Y. If a gives null, b is skipped and the code falls
            // through to notify the sender.
            AEventResult chainedResult = null;
            if (delayedEvents.Count > 0)
            {
                foreach (IApplicationEvent nextEvent in delayedEvents)
                {
                    chainedResult = handleEvent(nextEvent, MainEventLoop.EVENT_PRIORITY_CHAINED);
                    if (chainedResult == null) break;
                }
                // When a chained result is returned, the sender is not called back.
                if (chainedResult != null) return chainedResult;
            }

            
            if (ev.Sender != null)
            {
                // With no Continue result, the sender is called with null rather than with the
                // event.
                if (breakChainCount == 0) ev.Sender.eventHandleFinished(null);
                else if (handlerResult != null && handlerResult.Status == EventResultStatus.Continue)
                {
                    //takie trochę hackerskie, aczkolwiek użyteczne rozwiązanie jednego z problemów
                    if (ev is IApplicationEventWithResult)
                    {
                        (ev as IApplicationEventWithResult).Result = handlerResult;
                    }
                    // Every held result is a Continue one, the error of a handler that threw
                    // included, so the sender is always called back here.
                    ev.Sender.eventHandleFinished(ev);
                }
            }
            // curResult is the last handler's result, whatever its status. Handlers answering
            // Continue then Unhandled return the Unhandled result; Continue then null returns the
            // Continue result.
            return curResult != null ? curResult : handlerResult;
        }

        /// <summary>
        /// Subscribers get the first say. Otherwise the error is logged, kept as
        /// ApplicationState.Current.LastError and returned wrapped in an EventResultError.
        /// </summary>
        private AEventResult handleEventException(Exception e, IApplicationEvent ev)
        {
            if (ExceptionOccured != null && ExceptionOccured(e) == true) return null;
            Log.Error("Exception while processing event {0}:{1}\r\n{2}",ev.GetType().Name, e.Message, e.StackTrace);
            ApplicationError ae = new ApplicationError(e.Message, e);
            ApplicationState.Current.LastError = ae;
            return new EventResultError(ae);
        }

        private List<IEventHandler> selectHandlersForEvent(IApplicationEvent ev, int minPriority)
        {
            // The selector builds new lists, so handleEvent iterates them after the lock is
            // released, even while registrations go on.
            lock (handlerMutex) { return selector.select(this.handlersByTypeScope, ev, minPriority); }
        }

        private IApplicationEvent popEvent()
        {
            lock (eventMutex)
            {
                // Waits in a loop so that a wake-up with an empty stack waits again; only the loop
                // thread pops.
                while (eventStack.Count == 0) { System.Threading.Monitor.Wait(eventMutex); }
                return eventStack.Pop();
            }
        }

        private void pushEvent(IApplicationEvent ev)
        {
            // Pulse wakes one waiter, which is enough for the single loop thread.
            lock (eventMutex) { eventStack.Push(ev); System.Threading.Monitor.Pulse(eventMutex); }
        }

        public static void SendEvent(IApplicationEvent ev)
        {
            // Queues the event for the loop thread and returns without waiting.
            instance.pushEvent(ev);
        }

        public static void ProcessEvent(IApplicationEvent ev)
        {
            // Handles the event on the calling thread and discards the result.
            instance.handleEventSync(ev);
        }

        /// <summary>
        /// Wires the provider's PushEvent to the asynchronous queue and its ProcessEvent to
        /// synchronous handling.
        /// </summary>
        public void registerEventProvider(IEventProvider provider)
        {
            string providerName = null;
            // A null provider makes GetType throw, and the empty catch turns that into a silent
            // return.
            try { providerName = provider.GetType().Name; }
            catch { return; }
            bool registered = false;
            lock (providerMutex)
            {
                // A second provider of the same class is ignored with a warning, and its delegates
                // are left unset.
                if (registeredProviders.ContainsKey(providerName)) Log.Warning(this, "provider {0} is already registered", providerName);
                else
                {
                    provider.PushEvent = providerDelegate;
                    provider.ProcessEvent = providerSyncDelegate;
                    registeredProviders.Add(providerName, provider);
                    registered = true;
                }
            }
            if (registered) Log.Verbose(this, "registered provider {0}", providerName);
        }

        public void stopEventProvider(IEventProvider provider)
        {
            // The entry is found by class name, and PushEvent is cleared on the provider passed
            // in.
            string providerName = provider.GetType().Name;
            bool stopped = false;
            lock (providerMutex)
            {
                if (!registeredProviders.ContainsKey(providerName)) Log.Warning(this, "provider {0} is not registered", providerName);
                else
                {
                    provider.PushEvent = null;
                    registeredProviders.Remove(providerName);
                    stopped = true;
                }
            }
            if (stopped) Log.Verbose(this, "stopped provider {0}", providerName);
        }

        /// <summary>
        /// Clears PushEvent on every provider before emptying the table.
        /// </summary>
        public void stopAllProviders()
        {
            lock (providerMutex)
            {
                foreach (KeyValuePair<string, IEventProvider> pair in registeredProviders)
                {
                    pair.Value.PushEvent = null;
                }
                registeredProviders.Clear();
            }
            Log.Verbose(this, "stopped all providers");
        }

        public void registerEventHandler(IEventHandler handler)
        {
            // Duplicates are detected by getHandlerName, so a second instance of the same class is
            // ignored with a warning.
            string handlerName = getHandlerName(handler);

            bool registered = false;
            lock (handlerMutex)
            {
                if (registeredHandlers.ContainsKey(handlerName)) Log.Warning(this, "handler {0} is already registered", handlerName);
                else
                {
                    registeredHandlers.Add(handlerName, handler);

                    for (int typeIndex = 0; typeIndex < eventTypes.Length; typeIndex++)
                    {
                        EventType eType = (EventType)eventTypes.GetValue(typeIndex);
                        // A handler answering Any is placed under every listed type, Any itself
                        // included, so with one accepted scope it lands in ten lists.
                        if (!handler.handlesType(eType) && !handler.handlesType(EventType.Any)) continue;

                        for (int scopeIndex = 0; scopeIndex < eventScopes.Length; scopeIndex++)
                        {
                            EventScope eScope = (EventScope)eventScopes.GetValue(scopeIndex);
                            if (!handler.handlesScope(eScope)) continue;

                            // Equality and hashing of this key use only Type and Scope, so it
                            // finds the list created by an earlier registration.
                            EventTypeDescriptor descr = new EventTypeDescriptor()
                            {
                                Scope = eScope,
                                Type = eType
                            };
                            List<IEventHandler> handlers = null;
                            if (handlersByTypeScope.ContainsKey(descr)) { handlers = handlersByTypeScope[descr]; }
                            else
                            {
                                handlers = new List<IEventHandler>();
                                handlersByTypeScope.Add(descr, handlers);
                            }

                            handlers.Add(handler);
                            handlers.Sort(new EventHandlerComparer());
                        }
                    }
                    registered = true;
                }
            }
            if (registered) Log.Verbose(this, "registered event handler {0}", handlerName);
        }

        /// <summary>
        /// Walks the same type and scope pairs as registration, so it relies on handlesType and
        /// handlesScope giving the same answers as when the handler was added. Emptied lists stay
        /// in the table.
        /// </summary>
        public void stopEventHandler(IEventHandler handler)
        {
            string handlerName = getHandlerName(handler);
            bool stopped = false;
            lock (handlerMutex)
            {
                if (!registeredHandlers.ContainsKey(handlerName)) Log.Warning(this, "handler {0} is not registered", handlerName);
                else
                {
                    registeredHandlers.Remove(handlerName);

                    for (int typeIndex = 0; typeIndex < eventTypes.Length; typeIndex++)
                    {
                        EventType eType = (EventType)eventTypes.GetValue(typeIndex);
                        if (!handler.handlesType(eType) && !handler.handlesType(EventType.Any)) continue;

                        for (int scopeIndex = 0; scopeIndex < eventScopes.Length; scopeIndex++)
                        {
                            EventScope eScope = (EventScope)eventScopes.GetValue(scopeIndex);
                            if (!handler.handlesScope(eScope)) continue;

                            EventTypeDescriptor descr = new EventTypeDescriptor()
                            {
                                Scope = eScope,
                                Type = eType
                            };
                            if (!handlersByTypeScope.ContainsKey(descr))
                            {
                                Log.Warning(this, "unable to unregister handler {0} from event type {1}, scope {2}", handlerName, eType, eScope);
                                continue;
                            }

                            handlersByTypeScope[descr].Remove(handler);
                        }
                    }
                    stopped = true;
                }
            }
            if (stopped) Log.Verbose(this, "stopped handler {0}", handlerName);
        }

        /// <summary>
        /// Generic handler types use the full name, which includes their type arguments, so
        /// different instantiations of one generic class register separately. Other types use the
        /// short name, so classes with equal names in different namespaces count as the same
        /// handler.
        /// </summary>
        private string getHandlerName(IEventHandler handler)
        {
            return handler.GetType().IsGenericType ? handler.GetType().FullName : handler.GetType().Name;
        }

        /// <summary>
        /// After this, every event finds no handler, and handleEvent returns null without calling
        /// back the sender.
        /// </summary>
        public void stopAllHandlers()
        {
            lock (handlerMutex)
            {
                registeredHandlers.Clear();
                handlersByTypeScope.Clear();
            }
            Log.Verbose(this, "stopped all event handlers");
        }
    }
}
