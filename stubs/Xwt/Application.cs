// Stand-in for Xwt.Application and Xwt.Toolkit (Xwt toolkit): the UI loop runs on the thread that
// calls Run; Invoke and await continuations are queued to it, and the terminal front end feeds it
// the lines read from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xwt
{
    public sealed class UILoop
    {
        internal UILoop()
        {
        }
    }

    public sealed class Toolkit
    {
        private Toolkit(ToolkitType type) => Type = type;

        public ToolkitType Type { get; }

        public static Toolkit CurrentEngine { get; private set; }

        internal static void Set(ToolkitType type) => CurrentEngine = new Toolkit(type);
    }

    public static class Application
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static volatile bool _exit;

        /// <summary>Set by an engine (Xwt.Mac) to start the host application when the loop starts.</summary>
        internal static Action EngineStart { get; set; }

        public static UILoop MainLoop { get; private set; }

        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        public static void Initialize(ToolkitType type) => Toolkit.Set(type);

        public static void Invoke(Action action) => Queue.Add(action);

        /// <summary>Runs the UI loop until Exit: queued actions, then the terminal's input lines.</summary>
        public static void Run()
        {
            _exit = false;
            MainLoop = new UILoop();
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            Terminal.StartInput(line => Queue.Add(() => Terminal.Handle(line)), () => Queue.Add(Exit));
            Queue.Add(() => EngineStart?.Invoke());
            while (!_exit)
            {
                var action = Queue.Take();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (UnhandledException == null)
                        throw;
                    UnhandledException(null, new ExceptionEventArgs(e));
                }

                if (Queue.Count == 0 && !_exit)
                    Terminal.PrintIfChanged();
            }
        }

        public static void Exit()
        {
            _exit = true;
            Queue.Add(() => { });
        }

        public static void Dispose() => MainLoop = null;

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
