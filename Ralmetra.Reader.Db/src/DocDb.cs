/*
 * Gives static access to the document database held by SqlDocDb and reports whether doc.db3 exists
 * in SqlConfig.DATA_DIR. Initialize returns whether Instance is non-null, and its flagged overload
 * first clears SqlDocDb.instance.
 */
namespace Ralmetra.Reader.Db
{
  using System;
  using System.IO;

  using Ralmetra.Reader.Db.Sql;


  public static class DocDb
  {
    public static IDocDb Instance
    {
      get { return SqlDocDb.Instance; }
    }

    public static Boolean DatabaseFileExists
    {
      get { return File.Exists( Path.Combine( SqlConfig.DATA_DIR, "doc.db3" ) ); }
    }

    public static Boolean Initialize( Boolean force )
    {
      if ( Sql.SqlDocDb.instance != null )
      {
        Sql.SqlDocDb.instance = null;
      }
      return DocDb.Initialize();
    }
    public static Boolean Initialize()
    {
      return Instance != null;
    }
  }
}
