/*
 * Wraps a command string as an internal user-action event, carrying it in UserCommandArgs.
 */
using System;

namespace Ralmetra.Reader.ControlFlow.Events.Internal {
	public class UserCommandEvent : AbstractInternalEvent<UserCommandArgs> {
        /// <summary>
        /// Marked obsolete as an error, so direct calls are rejected; only reflection can call it,
        /// and that leaves Argument unset.
        /// </summary>
        [Obsolete("only for reflection", true)] public UserCommandEvent() { }

        public UserCommandEvent(string cmd) {
            Argument = new UserCommandArgs() {Command = cmd};
        }

        public override EventType Type { get { return EventType.UserAction; } }
    }
}
