/*
 * Implements name-value property storage on top of SqlDatabase commands, with subclasses supplying
 * the query texts. Each query format takes the property name through {0} and, for writes, the
 * value through the bound :val parameter. Reads run the select and map a missing or NULL result to
 * a default, and writes update first and insert when nothing matched. AAutoFillSettingsDb adds a
 * further insert-on-miss step for stores whose rows may not exist yet.
 */
namespace Ralmetra.Reader.Db.Sql
{
  using System;
  using System.Data;


  public abstract class ASqlSettingsDb
  {
    protected abstract string UpdateQueryFormat { get; }

    protected abstract string SelectQueryFormat { get; }

    /// <summary>
    /// Defaults to the configuration database; subclasses can point the same queries at another
    /// SqlDatabase.
    /// </summary>
    protected virtual SqlDatabase Db
    {
      get { return SqlConfig.Instance; }
    }

    /// <summary>
    /// The base getter throws NotSupportedException, so deleteProperty works only in subclasses
    /// that override this format.
    /// </summary>
    protected virtual string DeleteQueryFormat
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Null by default, which turns off the insert fallback in updateProperty.
    /// </summary>
    protected virtual string InsertQueryFormat
    {
      get { return null; }
    }

    protected internal virtual int deleteProperty( string name )
    {
      int result = 0;
      using ( IDbCommand update_cmd = Db.getCommand() )
      {
        update_cmd.CommandText = string.Format( DeleteQueryFormat, name );

        result = update_cmd.ExecuteNonQuery();
      }
      return result;
    }

    protected internal virtual int updateProperty<T>( string name, T val, bool nullAllowed = false )
    {
      // The null check only matters when T is a reference or nullable type; a plain struct val is
      // never null.
      if ( !nullAllowed )
      {
        if ( val == null )
        {
          throw new Exception( "property " + name + " cannot be set to null" );
        }
      }

      int result = 0;

      using ( IDbCommand update_cmd = Db.getCommand() )
      {
        update_cmd.CommandText = string.Format( UpdateQueryFormat, name );

        update_cmd.Parameters.Add( Db.getParameter( ":val", val ) );

        result = update_cmd.ExecuteNonQuery();
      }


      // Zero affected rows means no row had this name yet, so with an insert format available the
      // value is written as a new row. For example, setting a never-stored key runs UPDATE (0
      // rows), then INSERT (1 row), and returns 1.
      if ( result == 0 && InsertQueryFormat != null )
      {
        using ( IDbCommand insert_cmd = Db.getCommand() )
        {
          insert_cmd.CommandText = string.Format( InsertQueryFormat, name );

          insert_cmd.Parameters.Add( Db.getParameter( ":val", val ) );

          result = insert_cmd.ExecuteNonQuery();
        }
      }

      return result;
    }

    protected internal T getProperty<T>( string name )
    {
      object val;
      using ( IDbCommand Cmd = Db.getCommand() )
      {
        Cmd.CommandText = string.Format( SelectQueryFormat, name );

        val = Cmd.ExecuteScalar();
        // A missing row and a stored NULL are treated alike and return default(T), so an absent
        // Boolean property reads as false.
        if ( val == null || val == DBNull.Value )
        {
          return default( T );
        }
      }
      return SqlDatabase.getValue<T>( val );
    }

    protected internal T getProperty<T>( string name, T defaultVal )
    {
      using ( IDbCommand Cmd = Db.getCommand() )
      {
        Cmd.CommandText = string.Format( SelectQueryFormat, name );

        object val = Cmd.ExecuteScalar();
        if ( val == null || val == DBNull.Value )
        {
          return defaultVal;
        }
        return SqlDatabase.getValue<T>( val );
      }
    }

    protected internal T? getPropertyNullable<T>( string name )
      where T: struct
    {
      IDbCommand Cmd = Db.getCommand();
      Cmd.CommandText = string.Format( SelectQueryFormat, name );

      object val = Cmd.ExecuteScalar();
      if ( val == null || val == DBNull.Value )
      {
        return null;
      }
      return SqlDatabase.getValueNullable<T>( val );
    }
  }

  /// <summary>Bazowa klasa ustawień typu klucz-wartość, która przy zapisie dodaje brakujący wiersz do bazy danych.
  /// <para />Uwaga: Klasa NIE używa żadnych cache'y.</summary>
  public abstract class AAutoFillSettingsDb: ASqlSettingsDb
  {
    protected internal int _updateProperty<T>( string name, T val, bool nullAllowed )
    {
      int result = base.updateProperty<T>( name, val, nullAllowed );
      if ( result == 0 )
      {
        using ( IDbCommand insert_cmd = Db.getCommand() )
        {
          insert_cmd.CommandText = string.Format( InsertQueryFormat, name );

          insert_cmd.Parameters.Add( Db.getParameter( ":val", val ) );

          result = insert_cmd.ExecuteNonQuery();
        }
      }
      return result;
    }
  }
}
