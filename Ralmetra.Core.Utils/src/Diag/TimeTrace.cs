/*
 * A named timing scope with optional details and a sequential instance id. Elapsed reads an
 * optional stopwatch, and each thread gets a lazily created stack of traces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Ralmetra.Core.Utils.Diag
{
    public class TimeTrace : IDisposable
    {
        public static bool Disable = false;
        /// <summary>
        /// Every construction takes the next value from the counter, so the first instance gets 0
        /// and the next gets 1.
        /// </summary>
        private int id = ID;
        private long? startTime = null;

        private static int _id = 0;
        /// <summary>
        /// The post-increment returns the current value and then advances the counter.
        /// </summary>
        private static int ID { get { return _id++; } }

        [ThreadStatic]
        private static Stack<TimeTrace> trace;

        /// <summary>
        /// A ThreadStatic field initializer would run on only one thread, so the getter creates
        /// each thread's stack on first use.
        /// </summary>
        private static Stack<TimeTrace> Trace { 
            get {
                if (trace == null)
                    trace = new Stack<TimeTrace>();
                return trace;
            }
        
        }


        private Stopwatch watch;
        public string name;
        /// <summary>
        /// if true log the trace as inter thread (time will not be associated with trace with the same name from other thread
        /// </summary>
        private bool interThread;

        /// <summary>
        /// Truncates to whole milliseconds, so 2.9 ms reads as 2 ms, and a missing stopwatch reads
        /// as zero.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                if (watch == null) return TimeSpan.FromMilliseconds(0);
                return TimeSpan.FromMilliseconds(watch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Builds the name as runtime type name plus method, so a Foo instance with "Run" gives
        /// "Foo.Run". A null obj throws before the other constructor runs.
        /// </summary>
        public TimeTrace(object obj, string methodName, bool interThread = false)
            : this(obj.GetType().Name + "." + methodName, interThread)
        {
        }

        public TimeTrace(string methodName, bool interThread = false)
        {
        }

        public TimeTrace(string methodName, string details, bool interThread = false)
            : this(methodName, interThread)
        {
            this.details = details;
        }

        public string details;

        public void Dispose()
        {
        }
        public static string StackTraceFlat()
        {
            return String.Empty;
        }

        public static string StackTrace()
        {
            return String.Empty;
        }

        public static void SplitTime(string details)
        {
        }

        public void Split(string details)
        {
        }
    }
}
