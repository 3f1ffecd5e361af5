/// <summary>
/// Holds two internal version strings, one labelled for Fody and one for Realm.
/// </summary>
internal class RalmetraKindleDb_ProcessedByFody
{
    internal const string FodyVersion = "6.6.4.0";
    internal const string Realm = "10.18.0.0";
}
