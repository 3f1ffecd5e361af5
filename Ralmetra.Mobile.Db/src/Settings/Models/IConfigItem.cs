namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// Marks a settings model stored as a single record under primary key 1.
    /// </summary>
    public interface IConfigItem
    {
    }
}
