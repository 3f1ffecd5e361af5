/// <summary>
/// Holds two internal string constants that name the Fody and Realm builds this assembly was
/// processed with.
/// </summary>
internal class RalmetraMobileDb_ProcessedByFody
{
	internal const string FodyVersion = "6.6.4.0";

	internal const string Realm = "10.18.0.0";
}
