namespace Ralmetra.Mobile.IoC
{
    /// <summary>
    /// A value for the constructor parameter of this name, given at resolve time.
    /// </summary>
    public record Parameter(string Name, object Value);
}
