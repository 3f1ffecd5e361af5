/*
 * Reports a validation outcome and stores a null error as an empty string.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public class ValidatorResult
	{
		public static ValidatorResult ValidResult { get; } = new ValidatorResult(null);

		public string Error { get; }
		/// <summary>
		/// Valid exactly when the error text is empty, as with ValidResult.
		/// </summary>
		public bool IsValid => string.IsNullOrEmpty(Error);

		public ValidatorResult(string error = null)
		{
			Error = error ?? string.Empty;
		}
	}
}
