/*
 * Supplies the database path as a string through one parameterless method.
 */
namespace Ralmetra.Mobile.AudioPlayer
{
    public interface IDatabasePathProvider
    {
        string GetDatabasePath();
    }
}
