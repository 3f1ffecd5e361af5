using Ralmetra.Core.Comm.Data;

namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited {
	/// <summary>
	/// Subscription state of the unlimited reading plan, backed by int with every value set
	/// explicitly. Server responses carry these states, so renumbering or reordering members would
	/// change which state each number maps to.
	/// </summary>
	public enum UnlimitedState : int {
		/// <summary>user did not try ULS yet</summary>
		NEW_USER = 0,

		/// <summary>user is currently using trial plan</summary>
		TRIAL = 1,

		/// <summary>user is currently using periodical plan of concrete length</summary>
		PERIOD = 2,

		/// <summary>user is currently using recurring plan</summary>
		RECURRING = 3,

		/// <summary>last payment was rejected by the providing institution</summary>
		REJECTED = 4,

		/// <summary>user has terminated a recurring payment</summary>
		TERMINATED = 5,

		/// <summary>user's recurring payment has expired</summary>
		EXPIRED = 6,

		/// <summary>
		/// the state is caused by user choice or re-enabling recurring payments
		/// after it was terminated
		/// </summary>
		ACTIVATING = 7,

		/// <summary>
		/// if a <see cref="TRIAL" /> plan limited to a maximum number of words
		/// has reached its limit
		/// </summary>
		WORD_LIMIT_REACHED = 8,

		// Spellings the older reader engine (Ralmetra.Reader.Db SqlConfig) uses for the same states.
		NONE = NEW_USER,
		OVERLIMIT = WORD_LIMIT_REACHED,

		// Older access states the reader engine checks; the current server sends none of them,
		// so its access check never grants more than read-only for the states above.
		ACTIVE = 9,
		LIMITED = 10,
		FULL = 11,
		CONDRO = 12,

		// Spellings the Kindle desktop program (Ralmetra.Kindle.Common) uses for the states above.
		None = NEW_USER,
		New = NEW_USER,
		PLAN_EXPIRED = EXPIRED,
		Demo = TRIAL,
		Single = PERIOD,
		Currentlyfor30Days = PERIOD,
		Ok = RECURRING,
		Active = RECURRING,
		Canceled = TERMINATED,
		InactiveOrDeactivated = TERMINATED,
		Rejected = REJECTED,

		// States the Kindle desktop program (Ralmetra.Kindle.Common) checks that the current server sends none of.
		Error = 13,
		BanToTime = 14,
		MISSING_PHONE = 15,
		ACTIVE_DOWNLOAD = 16,
		ACTIVE_READ = 17,
		ACTIVE_GRACE = 18,
		HIBERNATED = 19,

		// Spellings the mobile database (Ralmetra.Mobile.Db UnlimitedInfo) uses for the same states.
		Expired = EXPIRED,
		Cancelled = TERMINATED,

		// States the mobile database checks that the older protocol has no number for.
		Suspended = 20,
		IsSyncNecessary = 21,
		OfflineActive = 22,
		Disabled = 23,
		// The state the older reader engine (Ralmetra.Reader.Sync) checks before sending reading stats: the
		// device's key was revoked.
		KeyWasRevoked = 24,
		// Spellings the older app's screens (Ralmetra) use for the states above, and the state they
		// show before any is known or when the plan is probably not active, which the current server
		// sends none of.
		Trial = TRIAL,
		OneTime = PERIOD,
		Subscription = RECURRING,
		Terminated = TERMINATED,
		Ended = EXPIRED,
		NotPurchased = NEW_USER,
		Unknown = 25,
		ProbablyNotActive = 26
	}
}
