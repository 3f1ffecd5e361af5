/*
 * Loads the debug settings from a key-value store at construction and writes every public property
 * back on Save.
 */
namespace Ralmetra.Reader.Db.Sql
{
  using Ralmetra.Reader.Db;

  public class SqlDebugSettings: DebugSettings
  {

    private SqlKeyValueStore store;
    public SqlDebugSettings(SqlKeyValueStore store)
    {
      this.store= store;
      store.Load(this);

    }

    #region Overrides of DebugSettings

    public override void Save()
    {
      store.Save( this );
    }

    #endregion
  }
}
