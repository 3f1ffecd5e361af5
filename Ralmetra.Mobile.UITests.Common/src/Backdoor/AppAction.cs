/*
 * Pairs an action kind with the file name its result goes to, as a record with value equality over
 * both properties.
 */
namespace Ralmetra.Mobile.UITests.Common.Backdoor
{
	public record AppAction
	{
		public AppAction(AppActionKind ActionKind, string ResultFileName)
		{
			this.ActionKind = ActionKind;
			this.ResultFileName = ResultFileName;
		}

		public AppActionKind ActionKind { get; init; }
		public string ResultFileName { get; init; }

		/// <summary>
		/// Allows tuple syntax, e.g. var (kind, file) = action;
		/// </summary>
		public void Deconstruct(out AppActionKind ActionKind, out string ResultFileName)
		{
			ActionKind = this.ActionKind;
			ResultFileName = this.ResultFileName;
		}
	}
}
